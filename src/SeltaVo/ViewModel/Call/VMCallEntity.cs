/*
 * Holds the view model for one attendee of a call report. It wraps the attendee's record (account,
 * person, user or medical event), derives a display name and entity type from it, and, while the
 * report is editable, loads addresses, sampling eligibility, restricted products and products
 * allowed on the TSF. Each instance points back to its VMCallReport for settings and shared lists.
 * In group unique calls it also owns a child call (AttendeeCall) whose details, key messages,
 * samples and signature it loads into its own collections. Validate rebuilds Errors. The signature
 * properties follow a remote signature request from pending to received to accepted, and the
 * receiver and signee flags are kept single through the report's attendee list.
 */
using AutoMapper;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using DataModelsShared.RemoteSignature;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Messaging;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Core.Configuration;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.Views.Navigation;
using MelneDor.Common.Applications.Models;
using SeltaVo.Core.Messaging.Call;
using SeltaVo.Localization;
using SeltaVo.Messaging;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Service.Log;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.Call;
using SeltaVo.View.Metadata.Call;
using SeltaVo.ViewModel.CLM;
using SeltaVo.ViewModel.Call.CallFollowup;

namespace SeltaVo.ViewModel.Call
{
    public class VMCallEntity : TortenexObservableObject, IComparable<VMCallEntity>, ICallEntity
    {
        /// <summary>
        /// Marker value in a TSF's allowed product list. When the list contains it,
        /// IsProductAllowedOnTSF rejects every non-empty product name.
        /// </summary>
        private const string NO_PRODUCTS = "NO PRODUCTS";
        /// <summary>
        /// Resolved from the service locator the first time ValidateMedicalDiscussionRequired runs,
        /// then reused.
        /// </summary>
        private ICallReportMedicalDiscussionRequiredValidator _medicalDiscussionRequiredValidator;

        /// <summary>
        /// Button captions for SignatureActionName, read from the remote meeting message catalog
        /// once per instance, with English text as the fallback.
        /// </summary>
        private string _requestSigLabel = MessageManager.getMessageCatalogWithDefault("REQUEST_SIGNATURE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Request Signature");
        private string _cancelRequestLabel = MessageManager.getMessageCatalogWithDefault("CANCEL_SIGN_REQUEST_TITLE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Cancel Signature Request");
        private string _reviewSigLabel = MessageManager.getMessageCatalogWithDefault("REVIEW_SIGNATURE_TITLE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Review Signature");
        private bool _isNewChildCallFromCLM;
        private SObject _entity = null;
        private string _invitedLabel;
        private bool _hasInvite = false;
        private MChildAccount _childAccount = null;

        private string _warning = null;
        private bool _receiver = false;
        private bool _signee = false;
        private bool _attending = false;
        private VMAttendeeCall _attendeeCall = null;
        private bool _canSample = true;
        private bool _selectedForMass = false;
        /// <summary>
        /// Resolved from the service locator while each instance is constructed, so a locator must
        /// be configured before any VMCallEntity is created, including one made with the
        /// parameterless constructor.
        /// </summary>
        private IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Starts as the shared SampleOptInNull value until InitSampleOptInStatus creates a real
        /// status for a person account.
        /// </summary>
        private VMSampleOptInStatus _SampleOptInStatusVM = VMSampleOptInStatus.SampleOptInNull;
        /// <summary>
        /// Set only by the constructor that takes a callLocation flag; initAccountAddress uses it
        /// to decide which addresses to request.
        /// </summary>
        private bool _isCallLocation = false;
        /// <summary>
        /// Addresses loaded by initAccountAddress, plus any parent address or ship-to address the
        /// call references that the load did not return. The list instance is kept and only
        /// cleared, appended to and sorted in place.
        /// </summary>
        private List<MAddress> _addresses = new List<MAddress>();
        private string _personId;
        /// <summary>
        /// Replaced as a whole through Reset in UpdateStateDistribAddresses.
        /// </summary>
        private BatchObservableCollection<MAddress> _stateDistributorAddresses = new BatchObservableCollection<MAddress>();
        /// <summary>
        /// Placeholder shown until init() writes a name taken from the entity.
        /// </summary>
        private string _displayName = MessageManager.StringNone;
        private bool _removeable = true;
        /// <summary>
        /// Product names this account may not receive, taken from its ';;'-separated
        /// restricted_products__v.
        /// </summary>
        private ISet<string> _restrictedProducts = new HashSet<string>();
        /// <summary>
        /// Product names from the account's TSF row. An empty set means no TSF restriction applies.
        /// </summary>
        private ISet<string> _allowedProductsOnTSF = new HashSet<string>();
        private int _sampleCount = 0;
        /// <summary>
        /// A public field. CleanUpCloneReferences replaces it with a new collection, so anything
        /// still holding the old instance no longer sees new errors.
        /// </summary>
        public ObservableCollection<string> _errors = new ObservableCollection<string>();
        private string _signatureDate;
        private bool _isSignatureActionInProgress;
        /// <summary>
        /// Per-attendee lists used in group unique calls. The CallDetails and CallCLMKeyMessages
        /// getters return these only when the report is group unique, an attendee call exists and
        /// mass detail mode is off; otherwise they return the report's shared lists.
        /// </summary>
        private ObservableCollection<CallDetail> _callDetails = new ObservableCollection<CallDetail>();
        private ObservableCollection<CallKeyMessage> _callCLMKeyMessages = new ObservableCollection<CallKeyMessage>();
        private ObservableCollection<MCallObjective> _clmCallObjectives = new ObservableCollection<MCallObjective>();
        private ObservableCollection<MCallClickstream> _callClickstreams = new ObservableCollection<MCallClickstream>();
        private ObservableCollection<CallKeyMessage> _callKeyMessages = new ObservableCollection<CallKeyMessage>();
        /// <summary>
        /// Sample records split by product type as loadCallSamples reads the attendee call.
        /// Samples, alternative samples, BRC samples and high value promotions add to SampleCount;
        /// promotional and other items do not.
        /// </summary>
        public ObservableCollection<CallSample> _callSamples = new ObservableCollection<CallSample>();
        private ObservableCollection<CallSample> _callAltSamples = new ObservableCollection<CallSample>();
        private ObservableCollection<CallSample> _callBRCSamples = new ObservableCollection<CallSample>();
        private ObservableCollection<CallSample> _callPromotions = new ObservableCollection<CallSample>();
        private ObservableCollection<CallSample> _callHVPromotions = new ObservableCollection<CallSample>();
        private ObservableCollection<CallSample> _callOtherSamples = new ObservableCollection<CallSample>();
        /// <summary>
        /// Flat list for display: for each product type, a header item followed by that type's
        /// samples, built by insertToAllSamples.
        /// </summary>
        private ObservableCollection<SampleItem> _allSamples = new ObservableCollection<SampleItem>();
        /// <summary>
        /// Created on first use by SampleVM, and only for group unique calls.
        /// </summary>
        private VMCallReportSamples _sampleVM = null;
        private IList<MAccount> _shipToLocations = new List<MAccount>();

        /// <summary>
        /// Maps call reference fields to their relationship names. The constructor for existing
        /// calls walks only the values, in enumeration order, and keeps the first relationship that
        /// holds a record with a non-empty id.
        /// </summary>
        internal static readonly Dictionary<string, string> EntityTypes = new Dictionary<string, string>()
        {
            { "account__v", "account__vr" },
            { "person__sys", "person__vr" },
            { "user__sys", "user__vr" },
            { "medical_event__v", "medical_event__vr" },
            { "account_plan__v", "account_plan__vr" }
        };

        /// <summary>
        /// Sets up nothing beyond the field initializers: CallReport stays null, init() does not
        /// run and EntityType keeps its default.
        /// </summary>
        public VMCallEntity()
        { }

        /// <summary>
        /// Builds the attendee for the report's own entity. For a new report it loads that entity
        /// from the navigation parameters and then picks a territory. For an existing call it reads
        /// the entity from the call's references.
        /// </summary>
        public VMCallEntity(VMCallReport callReport)
        {
            CallReport = callReport;
            _entity = null;
            if (callReport.VMState == eObjectState.New)
            {
                object newEntityId = null;
                // Only the first parameter found among account__v, person__v, user__v and
                // medical_event__v is used. The record is loaded with the field list the report's
                // data service uses for the matching parent relationship, then stored back into
                // the call's references.
                if (callReport.Parameters.TryGetValue("account__v", out newEntityId))
                {
                    _entity = DataServiceUtils.GetObjectFromId("account__v", newEntityId as string, callReport.DataSvc.GetParent("account__vr").SelectFields);
                    callReport.Call.References["account__vr"] = _entity;
                }
                else if (callReport.Parameters.TryGetValue("person__v", out newEntityId))
                {
                    _entity = DataServiceUtils.GetObjectFromId("person__sys", newEntityId as string, callReport.DataSvc.GetParent("person__vr").SelectFields);
                    callReport.Call.References["person__vr"] = _entity;
                }
                else if (callReport.Parameters.TryGetValue("user__v", out newEntityId))
                {
                    _entity = DataServiceUtils.GetObjectFromId("user__sys", newEntityId as string, callReport.DataSvc.GetParent("user__vr").SelectFields);
                    callReport.Call.References["user__vr"] = _entity;
                }
                else if (callReport.Parameters.TryGetValue("medical_event__v", out newEntityId))
                {
                    _entity = DataServiceUtils.GetObjectFromId("medical_event__v", newEntityId as string, callReport.DataSvc.GetParent("medical_event__vr").SelectFields);
                    callReport.Call.References["medical_event__vr"] = _entity;
                }
                // Runs only for new reports and after the entity is known, because the territory
                // lookup needs the entity id. With no parameter found, _entity is null and
                // initTerritory returns at once.
                initTerritory();
            }
            else if (callReport.Call != null)
            {
                foreach (var entityType in EntityTypes)
                {
                    // TryGetValue writes _entity even when it fails, setting it to null. If no
                    // relationship matches, _entity ends as whatever the last lookup left: null,
                    // or a record with an empty id.
                    if (callReport.Call.References.TryGetValue(entityType.Value, out _entity) && !string.IsNullOrEmpty(_entity.id))
                    {
                        break;
                    }
                }
            }

            // Runs for both branches, and also when no entity was found, in which case init()
            // returns at once.
            init();
        }

        /// <summary>
        /// Builds an attendee for a given entity. A child account passed in is used as given.
        /// Otherwise, when child accounts are enabled and the entity is an MAccount, the report
        /// looks one up.
        /// </summary>
        public VMCallEntity(VMCallReport callReport, SObject entity, MChildAccount childAccount = null)
        {
            CallReport = callReport;
            _entity = entity;
            if (childAccount != null)
            {
                ChildAccount = childAccount;
            }
            else if (TortenexSettings.EnableChildAccount && entity is MAccount)
            {
                ChildAccount = CallReport.GetChildAccount(entity as MAccount);
            }

            init();
        }

        /// <summary>
        /// Like the constructor above, but typed to MAccount and recording whether this attendee is
        /// the call location, which changes which addresses initAccountAddress requests. Here the
        /// child account lookup needs only a non-null entity.
        /// </summary>
        public VMCallEntity(VMCallReport callReport, MAccount entity, bool callLocation, MChildAccount childAccount = null)
        {
            _isCallLocation = callLocation;
            CallReport = callReport;
            _entity = entity;
            if (childAccount != null)
            {
                ChildAccount = childAccount;
            }
            else if (TortenexSettings.EnableChildAccount && (entity != null))
            {
                ChildAccount = CallReport.GetChildAccount(entity);
            }
            init();
        }
        public bool IsNewChildCallFromCLM
        {
            get => _isNewChildCallFromCLM;
            set
            {
                // Raises a change notice only when the value actually changes.
                if (_isNewChildCallFromCLM == value)
                {
                    return;
                }
                _isNewChildCallFromCLM = value;
                RaisePropertyChanged(nameof(IsNewChildCallFromCLM));
            }
        }

        public SObject Entity
        {
            get
            {
                return _entity;
            }
            set
            {
                // Compares by reference, so assigning the same object again does nothing, while a
                // different object for the same record counts as a change.
                if (_entity == value)
                {
                    return;
                }
                _entity = value;
                // Replacing the entity reruns init() so the name, type, addresses and sampling
                // data follow the new record. It is skipped without a report or in view mode.
                if (CallReport != null && CallReport.VMState != eObjectState.View)
                {
                    init();
                }
                RaisePropertyChanged("Entity");
            }
        }
        public override string ToString()
        {
            return DisplayName;
        }

        public string InvitedLabel
        {
            get
            {
                return _invitedLabel;
            }
            set
            {
                SetProperty(ref _invitedLabel, value);
            }
        }

        public bool HasInvite
        {
            get
            {
                return _hasInvite;
            }
            set
            {
                SetProperty(ref _hasInvite, value);
            }
        }

        /// <summary>
        /// Null when the entity is not an account, for example a person, user or medical event.
        /// </summary>
        public MAccount Account
        {
            get
            {
                return _entity as MAccount;
            }
        }

        /// <summary>
        /// Picks from the addresses in the same state as the call address, in this order: the TSF's
        /// address, then a primary address, then the most recently modified. If no address shares
        /// that state, getDefaultAddress falls back to all addresses. With no call address, only
        /// addresses whose state is null match.
        /// </summary>
        public MAddress DefaultLocationAddress
        {
            get
            {
                return getDefaultAddress(Addresses.Where(x => x.state_province__v == CallReport.CallAddress?.state_province__v).ToList());
            }
        }

        public VMSampleOptInStatus SampleOptInStatusVM
        {
            get { return _SampleOptInStatusVM; }
            set
            {
                _SampleOptInStatusVM = value;
                RaisePropertyChanged(nameof(SampleOptInStatusVM));
            }
        }
        /// <summary>
        /// Setting it also announces EntityDisplayName, because that value reads the child
        /// account's name.
        /// </summary>
        public MChildAccount ChildAccount
        {
            get
            {
                return _childAccount;
            }
            set
            {
                _childAccount = value;
                RaisePropertyChanged(nameof(ChildAccount));
                RaisePropertyChanged(nameof(EntityDisplayName));
            }
        }

        public VMCallReport CallReport { get; set; }

        public List<MAddress> Addresses
        {
            get
            {
                return _addresses;
            }
        }

        public BatchObservableCollection<MAddress> StateDistributorAddresses
        {
            get
            {
                return _stateDistributorAddresses;
            }
        }

        /// <summary>
        /// init() writes _displayName directly, so a name derived there raises no change notice;
        /// only this setter does.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    RaisePropertyChanged(nameof(DisplayName));
                }

            }
        }
        /// <summary>
        /// Shows the child account's parent-child name when this attendee is not the report's own
        /// entity, child accounts are enabled and that name has content; otherwise it shows
        /// DisplayName. The comparison with CallReport.Entity uses the Equals override, so it
        /// compares entity ids.
        /// </summary>
        public string EntityDisplayName
        {
            get
            {
                if (!Equals(CallReport.Entity) && TortenexSettings.EnableChildAccount && (ChildAccount?.parent_child_name__v).IsSomething(true))
                {
                    return ChildAccount.parent_child_name__v;
                }
                return DisplayName;
            }
        }
        /// <summary>
        /// Only users and person accounts have an identifier, read from user_identifier__v or
        /// account_identifier__v and returned as text when non-empty. Every other case returns an
        /// empty string.
        /// </summary>
        public string Identifier
        {
            get
            {
                if (EntityType.Equals(eCallEntityType.User) && Entity.GetValue("user_identifier__v") is object obj && !string.IsNullOrEmpty(obj.ToString()))
                {
                    return obj.ToString();
                }
                else if (EntityType.Equals(eCallEntityType.Person_Account) && Entity.GetValue("account_identifier__v") is object val && !string.IsNullOrEmpty(val.ToString()))
                {
                    return val.ToString();
                }
                return "";
            }
        }
        public string Warning
        {
            get { return _warning; }
            set
            {
                if (_warning != value)
                {
                    _warning = value;
                    RaisePropertyChanged("Warning");
                }
            }
        }

        /// <summary>
        /// Outside group unique calls only one attendee can be the sample receiver. Turning it on
        /// clears the current receiver, the report refreshes its receiver, and Signee takes the
        /// same value. In group unique calls only the field changes. The change notices below are
        /// raised even when the value did not change.
        /// </summary>
        public bool SampleReceiver
        {
            get { return _receiver; }
            set
            {
                if (_receiver != value)
                {
                    _receiver = value;
                    if (CallReport != null)
                    {
                        if (!CallReport.IsGroupUnique)
                        {
                            if (value && CallReport.SampleReceiver != null && CallReport.SampleReceiver != this)
                            {
                                CallReport.SampleReceiver.ClearSampleReceiver();
                            }
                            CallReport.UpdateSampleReceiver();
                            Signee = value;
                        }
                    }
                }
                RaisePropertyChanged("SampleReceiver");
                RaisePropertyChanged("SamplePillVisible");
            }
        }
        /// <summary>
        /// At most one attendee is the signee. Turning it on clears the current signee's field
        /// directly, so that attendee raises no notice of its own. The search runs before this
        /// field changes, so it cannot find this attendee. InitEntityRemovable then reruns, because
        /// removability depends on Signee.
        /// </summary>
        public bool Signee
        {
            get
            {
                return _signee;
            }
            set
            {
                if (_signee != value)
                {
                    if (value && CallReport != null)
                    {
                        VMCallEntity signee = CallReport.Attendees.FirstOrDefault(x => x.Signee);
                        if (signee != null)
                        {
                            signee._signee = false;
                        }
                    }

                    _signee = value;
                    RaisePropertyChanged("Signee");
                    InitEntityRemovable();
                }
            }
        }

        public bool Removable
        {
            get
            {
                return _removeable;
            }
            set
            {
                if (_removeable != value)
                {
                    _removeable = value;
                    RaisePropertyChanged("Removable");
                }
            }
        }

        public ISet<string> RestrictedProducts
        {
            get
            {
                return _restrictedProducts;
            }
        }

        public ISet<string> AllowedProductsOnTSF
        {
            get
            {
                return _allowedProductsOnTSF;
            }
        }

        /// <summary>
        /// Users and contacts cannot join a remote meeting; accounts and events can.
        /// </summary>
        public bool IsValidForRemoteMeeting
        {
            get
            {
                return EntityType != eCallEntityType.User && EntityType != eCallEntityType.Contact;
            }
        }

        /// <summary>
        /// Becoming an attendee loads the sample opt-in status and the ship-to locations. Turning
        /// attendance off leaves them as they were.
        /// </summary>
        public bool Attending
        {
            get
            {
                return _attending;
            }
            set
            {
                if (_attending != value)
                {
                    _attending = value;
                    if (_attending)
                    {
                        InitSampleOptInStatus();
                        InitAccountShipToLocations();
                    }
                    RaisePropertyChanged("Attending");
                    RaisePropertyChanged(nameof(AttendingAccount));
                }

            }
        }

        /// <summary>
        /// False for a signed attendee when the report requires signing details; otherwise true
        /// only for an attending account.
        /// </summary>
        public bool AttendingAccount
        {
            get
            {
                if (IsSigned() && CallReport.Detailing_SignDetails)
                {
                    return false;
                }
                return Attending && IsAccount;
            }
        }

        /// <summary>
        /// Also announces RequireSignature, which reads the card and signature fields of the
        /// attendee call.
        /// </summary>
        public VMAttendeeCall AttendeeCall
        {
            get
            {
                return _attendeeCall;
            }
            set
            {
                if (_attendeeCall != value)
                {
                    _attendeeCall = value;
                    RaisePropertyChanged(nameof(AttendeeCall));
                    RaisePropertyChanged(nameof(RequireSignature));
                }
            }

        }

        /// <summary>
        /// Set by init() from the entity's object name; it keeps the enum default when the entity
        /// is null or of another object type.
        /// </summary>
        public eCallEntityType EntityType { get; set; }

        public bool CanSample
        {
            get
            {
                return _canSample;
            }
            set
            {
                // Losing the right to sample also drops the sample receiver flag, through the
                // SampleReceiver setter and its rules.
                if (_canSample != value)
                {
                    _canSample = value;
                    RaisePropertyChanged("CanSample");
                    RaisePropertyChanged("SamplePillVisible");
                    if (!_canSample)
                    {
                        SampleReceiver = false;
                    }
                }
            }
        }
        /// <summary>
        /// Hidden on person calls. In view mode it shows only for the receiver. Otherwise it shows
        /// for an attendee that may sample while the report allows sample selection, or for the
        /// current receiver.
        /// </summary>
        public bool SamplePillVisible
        {
            get
            {
                if (CallReport.IsPersonCall())
                {
                    return false;
                }
                if (CallReport.IsViewMode())
                {
                    return SampleReceiver;
                }
                return (CanSample && CallReport.EnableSampleSelect) || SampleReceiver;
            }
        }

        public bool SelectedForMass
        {
            get
            {
                return _selectedForMass;
            }

            set
            {
                if (_selectedForMass != value)
                {
                    _selectedForMass = value;
                    RaisePropertyChanged("SelectedForMass");
                }
            }
        }

        public bool IsAccount
        {
            get
            {
                return _entity != null && _entity is MAccount;
            }
        }

        /// <summary>
        /// An attendee that is not an account itself (a user or contact); its attendee call stands
        /// for it where an account is needed, for example as a sample receiver.
        /// </summary>
        public bool NeedsAccount => _entity != null && !IsAccount;

        /// <summary>
        /// The attendee has already signed on its own, ahead of the call's main signature.
        /// </summary>
        public bool ProntoSigned => IsSigned();

        /// <summary>
        /// Every sample record of this entity: samples, alternative samples, BRC samples,
        /// promotional items, high value promotional items and other samples.
        /// </summary>
        public IEnumerable<CallSample> Samples => _callSamples.Concat(_callAltSamples).Concat(_callBRCSamples)
            .Concat(_callPromotions).Concat(_callHVPromotions).Concat(_callOtherSamples);

        /// <summary>
        /// Based on EntityType from init(), not on the entity's class, so it is false until init()
        /// has run.
        /// </summary>
        public bool IsPersonAccount
        {
            get
            {
                return _entity != null && EntityType == eCallEntityType.Person_Account;
            }
        }

        /// <summary>
        /// In a group unique call, true for every attendee that is not a person account, such as
        /// the group account, users and contacts.
        /// </summary>
        public bool IsGroupUniqueParentAccount
        {
            get
            {
                if (CallReport.IsGroupUnique && !IsPersonAccount)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Null without an attendee call or a ship-to location id, or when ShipToLocations, which
        /// is loaded when the attendee starts attending, has no account with that id.
        /// </summary>
        public MAccount GetShipToLocation()
        {
            MAccount location = null;
            if (AttendeeCall != null && !string.IsNullOrEmpty(AttendeeCall?.Call.ship_to_location__v))
            {
                location = ShipToLocations.Where(x => x.id == AttendeeCall.Call.ship_to_location__v).FirstOrDefault();
            }
            return location;
        }

        /// <summary>
        /// Looks up the attendee call's ship-to address id in this attendee's addresses. When it is
        /// not there and a ship-to location is also set, it reads the address from the repository.
        /// The fallback is AddressNone, so callers get an object rather than null.
        /// </summary>
        public MAddress ShipToAddress
        {
            get
            {
                MAddress address = null;

                if (AttendeeCall != null && !string.IsNullOrEmpty(AttendeeCall?.Call.ship_to_address__v))
                {
                    address = Addresses.FirstOrDefault(x => x.id == AttendeeCall.Call.ship_to_address__v);
                    if (address == null && !string.IsNullOrEmpty(AttendeeCall.Call.ship_to_location__v))
                    {
                        address = RepoAddress.GetCallAddress(AttendeeCall.Call.ship_to_address__v);
                    }
                }
                if (address == null)
                {
                    address = MAddress.AddressNone;
                }
                return address;
            }
        }

        public string ShipToLocation
        {
            get
            {
                if (AttendeeCall != null && AttendeeCall.Call != null)
                {
                    return AttendeeCall.Call.ship_to_location__v;
                }
                return null;
            }
        }

        /// <summary>
        /// True once the attendee call records a sample limit transaction or a disbursement order.
        /// InitEntityRemovable uses this to block removal.
        /// </summary>
        public bool IsSampleTransactionCreated
        {
            get
            {
                bool isSampleTransactionCreated = false;

                if (AttendeeCall != null && AttendeeCall.Call != null)
                {
                    isSampleTransactionCreated = AttendeeCall.Call.sample_limit_transaction_created__v || AttendeeCall.Call.disbursement_order_created__v;
                }

                return isSampleTransactionCreated;
            }
        }

        /// <summary>
        /// Loaded by InitAllowedProductsOnTSF; getDefaultAddress prefers the address named in its
        /// address__v.
        /// </summary>
        public MTSF AccountTSF { get; set; }

        public ObservableCollection<string> Errors
        {
            get
            {
                return _errors;
            }
        }

        /// <summary>
        /// Cached after the first non-empty result. Only person__sys entities yield an id; for any
        /// other entity it returns null and checks again on the next read.
        /// </summary>
        public string PersonId
        {
            get
            {
                if (string.IsNullOrEmpty(_personId))
                {
                    if ("person__sys".Equals(_entity?.SObjName))
                    {
                        _personId = _entity.id;
                    }
                }
                return _personId;
            }
        }

        /// <summary>
        /// Outside mass detail mode, a group unique attendee with an attendee call keeps its own
        /// details; in every other case the report's shared list is returned, so edits go to the
        /// report.
        /// </summary>
        public ObservableCollection<CallDetail> CallDetails
        {
            get
            {
                if (CallReport.IsGroupUnique && AttendeeCall != null && !CallReport.IsMassDetailMode)
                {
                    return _callDetails;
                }
                return CallReport.CallDetails;
            }
        }
        /// <summary>
        /// Follows the same rule as CallDetails.
        /// </summary>
        public ObservableCollection<CallKeyMessage> CallCLMKeyMessages
        {
            get
            {
                if (CallReport.IsGroupUnique && AttendeeCall != null && !CallReport.IsMassDetailMode)
                {
                    return _callCLMKeyMessages;
                }
                return CallReport.CallCLMKeyMessages;
            }
        }

        public ObservableCollection<MCallObjective> CLMCallObjectives
        {
            get
            {
                return _clmCallObjectives;
            }
        }

        public ObservableCollection<MCallClickstream> CallClickstreams
        {
            get
            {
                return _callClickstreams;
            }
        }

        public ObservableCollection<CallKeyMessage> CallKeyMessages
        {
            get
            {
                return _callKeyMessages;
            }
        }
        public ObservableCollection<CallSample> CallSamples
        {
            get
            {
                return _callSamples;
            }
        }
        internal ObservableCollection<CallSample> CallAltSamples
        {
            get
            {
                return _callAltSamples;
            }
        }
        internal ObservableCollection<CallSample> CallBRCSamples
        {
            get
            {
                return _callBRCSamples;
            }
        }
        internal ObservableCollection<CallSample> CallPromotions
        {
            get
            {
                return _callPromotions;
            }
        }

        internal ObservableCollection<CallSample> CallHVPromotions
        {
            get
            {
                return _callHVPromotions;
            }
        }
        internal ObservableCollection<CallSample> CallOtherSamples
        {
            get
            {
                return _callOtherSamples;
            }
        }

        public ObservableCollection<SampleItem> AllSamples
        {
            get
            {
                return _allSamples;
            }
        }

        /// <summary>
        /// Counts the samples, alternative samples, BRC samples and high value promotions found by
        /// the last loadCallSamples.
        /// </summary>
        public int SampleCount
        {
            get
            {
                return _sampleCount;
            }
            set
            {
                _sampleCount = value;
                RaisePropertyChanged(nameof(SampleCount));
            }
        }

        /// <summary>
        /// Requires TDDD sample validation and a default location address. The state check is false
        /// only when DefaultLocationAddress had to fall back to all addresses. Example: the call
        /// address is in TX and every address is in CA, so the fallback picks a CA address and this
        /// returns false.
        /// </summary>
        public bool ShowLocationDistribStatus
        {
            get
            {
                if (!CallReport.CallDataSamples.RequireValidateTDDDSamples(true))
                {
                    return false;
                }
                if (DefaultLocationAddress == null)
                {
                    return false;
                }
                return DefaultLocationAddress.state_province__v == CallReport.CallAddress?.state_province__v;
            }
        }

        /// <summary>
        /// Setting it recomputes Removable: an attendee with a signature date or a remote signature
        /// request cannot be removed. InitEntityRemovable also writes Removable by other rules, and
        /// the last one to write wins.
        /// </summary>
        public string SignatureDate
        {
            get
            {
                return _signatureDate;
            }
            set
            {
                _signatureDate = value;
                RaisePropertyChanged("SignatureDate");
                Removable = IsRemovable();
            }
        }

        public bool IsSignatureActionInProgress
        {
            get => _isSignatureActionInProgress;
            set => SetProperty(ref _isSignatureActionInProgress, value);
        }

        /// <summary>
        /// A signature is needed only when Samples_npdma is off, there is no signature date yet,
        /// and either Samples_nslns is off or the attendee has controlled samples while opt-in
        /// consent is active. After that, samples, alternative samples or high value promotions
        /// without a sample card, or BRC samples without a sample send card, call for a signature
        /// unless a remote request already exists. Example: with nslns off, no date, two samples
        /// and an empty sample_card__v, the result is true.
        /// </summary>
        public bool RequireSignature
        {
            get
            {
                bool isSampleDataPresent =
                CallReport.Samples_nslns && CallReport.IsSampleOptInConsentActive && (SampleVM.HasControlledCallBRCSample() || SampleVM.HasControlledCallSample());


                if (!CallReport.Samples_npdma && string.IsNullOrEmpty(_signatureDate) && (!CallReport.Samples_nslns || isSampleDataPresent))
                {
                    if ((
                        (_callSamples.Count > 0 || _callAltSamples.Count > 0 || _callHVPromotions.Count > 0)
                        && string.IsNullOrEmpty(AttendeeCall?.Call?.sample_card__v)
                        )
                        || (_callBRCSamples.Count > 0 && string.IsNullOrEmpty(AttendeeCall?.Call?.sample_send_card__v)))
                    {
                        return !HasSignatureUUIDPopulated;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Child call view model for this attendee, built on demand for signature actions and for
        /// opening the child call. InitUniqueData and RefreshChildCallObjectives set it back to
        /// null so the next use rebuilds it.
        /// </summary>
        public VMCallReport ChildVmCallReport { get; private set; }
        /// <summary>
        /// A non-blank request uuid on the attendee call marks a remote signature request that has
        /// been created.
        /// </summary>
        public bool HasSignatureUUIDPopulated => !string.IsNullOrWhiteSpace(AttendeeCall?.Call?.signature_request_uuid__v);

        /// <summary>
        /// This means signature request has been generated, but not signed yet
        /// </summary>
        public bool AsyncSignaturePending => IsAsyncRemoteSignatureRequestPending 
            && !IsAsyncRemoteSignatureCapturedOnServer
            && !IsAsyncRemoteSignatureSyncedToClient;

        /// <summary>
        /// This means customer has already signed either captured on client or server
        /// </summary>
        public bool AsyncSignatureReceived => IsAsyncRemoteSignatureCapturedOnServer || IsAsyncRemoteSignatureSyncedToClient;

        /// <summary>
        /// This means the signature has been accepted and a signature date is set on the attendee call
        /// </summary>
        public bool AsyncSignatureAccepted => AttendeeCall?.Call?.signature_date__v.HasValue ?? false;
        /// <summary>
        /// True when a request exists, is not yet accepted, and the child call's remote signature
        /// view reports a capture. It stays false until ChildVmCallReport has been built.
        /// </summary>
        public bool IsAsyncRemoteSignatureCapturedOnServer => HasSignatureUUIDPopulated && !AsyncSignatureAccepted
            && ChildVmCallReport is { } childVm
            && childVm.VmRemoteSignature.Value.IsSignatureCaptured;

        /// <summary>
        /// This means signature request is generated but the signature has not been accepted yet
        /// </summary>
        public bool IsAsyncRemoteSignatureRequestPending => HasSignatureUUIDPopulated && !AsyncSignatureAccepted;

        /// <summary>
        /// For a pending request, a local capture record for the uuid is enough; otherwise the
        /// stored request's status must be signature_captured__v. It is false when no request is
        /// pending.
        /// </summary>
        public bool IsAsyncRemoteSignatureSyncedToClient
        {
            get
            {
                if (IsAsyncRemoteSignatureRequestPending)
                {
                    var uuid = AttendeeCall.Call.signature_request_uuid__v;
                    if (SignatureUtils.IsSignatureRequestCaptured(uuid))
                    {
                        return true;
                    }
                    var signature = SignatureUtils.GetSignatureRequest(uuid);
                    return signature?.signature_request_status__v == "signature_captured__v";
                }

                return false;
            }
        }

        /// <summary>
        /// This means a signature request exists and a signature date is set
        /// </summary>
        public bool IsAsyncRemoteSignatureAccepted => HasSignatureUUIDPopulated && !string.IsNullOrWhiteSpace(SignatureDate);
        /// <summary>
        /// Picks the status in this order: request pending, signature received, signature required,
        /// otherwise canceled. Example: with a uuid, no date and no capture, the status is pending;
        /// once the signature is captured on this client, it becomes received.
        /// </summary>
        public CheckForSignatureCaptureResult.SignatureStatus SignatureStatus => AsyncSignaturePending ?
                                                                                    CheckForSignatureCaptureResult.SignatureStatus.AsyncRemoteSignaturePending :
                                                                                     AsyncSignatureReceived ?
                                                                                    CheckForSignatureCaptureResult.SignatureStatus.AsyncRemoteSignatureReceived :
                                                                                     RequireSignature ?
                                                                                    CheckForSignatureCaptureResult.SignatureStatus.NoSignatureRequested :
                                                                                    CheckForSignatureCaptureResult.SignatureStatus.AsyncSignatureCanceled;

        /// <summary>
        /// The canceled status maps to an empty caption.
        /// </summary>
        public string SignatureActionName
        {
            get
            {
                return SignatureStatus switch
                {
                    CheckForSignatureCaptureResult.SignatureStatus.AsyncRemoteSignaturePending => _cancelRequestLabel,
                    CheckForSignatureCaptureResult.SignatureStatus.AsyncRemoteSignatureReceived => _reviewSigLabel,
                    CheckForSignatureCaptureResult.SignatureStatus.NoSignatureRequested => _requestSigLabel,
                    _ => string.Empty
                };
            }
        }

        /// <summary>
        /// Outside group unique calls every attendee shares the report's sample view model; in
        /// group unique calls each attendee gets its own, created on first use and then kept.
        /// </summary>
        internal VMCallReportSamples SampleVM
        {
            get
            {
                if (!CallReport.IsGroupUnique)
                {
                    return CallReport.CallDataSamples;
                }

                return _sampleVM ??= new VMCallReportSamples(CallReport, this);
            }
        }

        /// <summary>
        /// Joins the product names of CallDetails with ', ', for example 'A, B'; it is empty when
        /// there are no details.
        /// </summary>
        public string CallDetailsTxt
        {
            get
            {
                StringBuilder result = new StringBuilder();
                foreach (CallDetail d in CallDetails)
                {
                    if (result.Length > 0)
                    {
                        result.Append(", ");
                    }
                    result.Append(d.Product.name__v);
                }
                return result.ToString();
            }
        }
        /// <summary>
        /// Skips header items, which carry no sample, and lists the rest as 'name (quantity)'
        /// joined by ', ', for example 'X (2), Y (1)'.
        /// </summary>
        public string CallSamplesTxt
        {
            get
            {
                StringBuilder allSamples = new StringBuilder();
                foreach (SampleItem sampleItem in _allSamples)
                {
                    if (sampleItem.CallSample is { } sample)
                    {
                        if (allSamples.Length > 0)
                        {
                            allSamples.Append(", ");
                        }
                        allSamples.Append(sample.Product.Product.name__v).Append(" (").Append(sample.Sample.quantity__v).Append(")");
                    }
                }
                return allSamples.ToString();
            }
        }


        public IList<MAccount> ShipToLocations
        {
            get => _shipToLocations;
        }

        /// <summary>
        /// Checks the network on every read.
        /// </summary>
        public bool IsInternetConnected => NetworkLog.GetNetworkStatus().HasInternetAccess;

        /// <summary>
        /// Returns a new command object on every read; each one runs SignatureAction.
        /// </summary>
        public RelayCommand SignatureActionCommand => new(SignatureAction);

        public bool SkipSavingCallForCLM { get; set; }

        /// <summary>
        /// Carries out the action for the current signature status. Cancel and review need a
        /// connection; only a new request may start offline. The child call view model is built
        /// once, its offline validation rules must pass (errors are copied to the parent report),
        /// then the status chooses cancel, review or request. Exceptions are logged rather than
        /// rethrown, and the busy flag is cleared in finally.
        /// </summary>
        private async void SignatureAction()
        {
            //Don't allow to send or cancel a signature request if no connection is available. Shows error message.
            if (SignatureStatus != CheckForSignatureCaptureResult.SignatureStatus.NoSignatureRequested
                && !IsInternetConnected)
            {
                VmCallAsyncSignatureRequestBanner.TryShowErrorModal(CallReport, VmCallAsyncSignatureRequestBanner.ErrorLabel, VmCallAsyncSignatureRequestBanner.LostConnectionLabel, VmCallAsyncSignatureRequestBanner.OkLabel);
                return;
            }
            try
            {
                IsSignatureActionInProgress = true;
                ChildVmCallReport ??= CallReport.CreateChildCallVM(this, false, true);
                //Run validation rules
                //Check for validation errors, for example missing required fields, prevent signature request if there are errors
                //Offline validations are all that can reliably be run since this is prior to call being saved and synced.
                if (!ChildVmCallReport.RunOfflineValidationRules(usePageLayout: false))
                {
                    VmCallAsyncSignatureRequestBanner.GetRecordErrorsToParent(ChildVmCallReport, CallReport);
                    IsSignatureActionInProgress = false;
                    return;
                }

                // The status is read again after validation. The canceled status matches no case
                // and does nothing.
                switch (SignatureStatus)
                {
                    case CheckForSignatureCaptureResult.SignatureStatus.AsyncRemoteSignaturePending:
                        await VmCallAsyncSignatureRequestBanner.TryCancelSignature(CallReport, ChildVmCallReport, ChildVmCallReport.ParentVM);
                        break;
                    case CheckForSignatureCaptureResult.SignatureStatus.AsyncRemoteSignatureReceived:
                        await VmCallAsyncSignatureRequestBanner.TryReviewSignature(CallReport, ChildVmCallReport, ChildVmCallReport.ParentVM);
                        break;
                    case CheckForSignatureCaptureResult.SignatureStatus.NoSignatureRequested:
                        //This delay is to wait for refresh of UI to invalidate and collapse previous messages after making changes such as CLM selection.
                        await Task.Delay(1);
                        VmCallAsyncSignatureRequestBanner.TryRequestSignature(CallReport, ChildVmCallReport, ChildVmCallReport.ParentVM);
                        break;
                }
            }
            catch (Exception)
            {
                ActivityLog.updateActionLog("SignatureAction", nameof(VMCallEntity), "Signature action failed for " + SignatureStatus.ToString(), (ActivityLog.logid)(-1));
            }
            finally
            {
                IsSignatureActionInProgress = false;
            }
        }

        /// <summary>
        /// Opens the entity's own record in view mode through the view model builder and the
        /// navigation service. A new command is created on every read.
        /// </summary>
        public RelayCommand ViewEntity { get => new(() => { var viewModel = ServiceLocator.Current.GetInstance<SeltaVo.ViewModel.Interfaces.IViewModelBuilder>().CreateInstance(_entity.id, _entity.SObjName, _entity.object_type__v, eObjectState.View, null); ServiceLocator.Current.GetInstance<Service.INavigationService>().Navigate(_entity.SObjName, viewModel); }); }

        /// <summary>
        /// Opens this attendee's child call. The report's command is set to Save first, and an
        /// editable report must pass ValidateParentCall, otherwise nothing opens.
        /// </summary>
        public RelayCommand OpenEntity
        {
            get
            {
                return new RelayCommand(() =>
                {
                    var callReport = CallReport;
                    callReport.CommandName = KnownCommand.Save;
                    if (callReport.VMState != eObjectState.View && !callReport.ValidateParentCall())
                    {
                        return;
                    }
                    // Rebuilt when no child view model exists or when it belongs to a different
                    // account, compared by account id.
                    if (ChildVmCallReport == null || Account?.id != ChildVmCallReport?.Account?.id)
                    {
                        InitChildVMCallReport(callReport);
                    }
                    ChildVmCallReport.ReturnToParentCallAfterSign = false;

                    //BUG: CRM - FOLLOW-UP Rejected During Unique Child Save
                    //This bug fix is following the reset of the child call report child object instances which previously caused this issue.
                    ((VMCallReport)ChildVmCallReport?.ReturnState?.ReturnVM)?.CallFollowups?.ForEach(c =>
                    {
                        c.SyncReferenceObject();
                        c.Model.IsNew_vod = false;
                    });

                    ServiceLocator.Current.GetInstance<Service.INavigationService>().Navigate("call2__v", ChildVmCallReport);
                });
            }
        }

        public RelayCommand<Button> CommandOpenDetails
        {
            get
            {
                return new RelayCommand<Button>((Button sender) =>
                {
                    // Opens to the left of the clicked button, at most 380 wide and 100 less than
                    // the window height tall.
                    TortenexFlyout flyout = new TortenexFlyout()
                    {
                        IsOpen = false,
                        MaxWidth = 380,
                        Placement = PlacementMode.Left,
                        PlacementTarget = sender,
                        MaxHeight = App.Window.Bounds.Height - 100
                    };
                    // The view model comes from the button's data context, not from this instance.
                    // The same holds for the samples, CLM and error flyouts.
                    VMOpenDetailingControl detailViewModel = new VMOpenDetailingControl(sender.DataContext as VMCallEntity);

                    OpenDetailingControl control = new OpenDetailingControl(detailViewModel);

                    flyout.Content = control;
                    flyout.IsOpen = true;
                });
            }
        }

        public RelayCommand<Button> CommandOpenSamples
        {
            get
            {
                return new RelayCommand<Button>((Button sender) =>
                {
                    TortenexFlyout flyout = new TortenexFlyout()
                    {
                        IsOpen = false,
                        MaxWidth = 380,
                        Placement = PlacementMode.Left,
                        PlacementTarget = sender,
                        MaxHeight = App.Window.Bounds.Height - 100
                    };
                    VMOpenSamplesControl samplesViewModel = new VMOpenSamplesControl(sender.DataContext as VMCallEntity);
                    OpenSamplesControl control = new OpenSamplesControl(samplesViewModel);
                    flyout.Content = control;
                    flyout.IsOpen = true;
                });
            }
        }

        public RelayCommand<Button> CommandOpenCLMs
        {
            get
            {
                // The handler is async: each CLM key message loads its thumbnail in turn before
                // the flyout opens.
                return new RelayCommand<Button>(async (Button sender) =>
                {
                    TortenexFlyout clmFlyout = new TortenexFlyout()
                    {
                        IsOpen = false,
                        MaxWidth = 380,
                        Placement = PlacementMode.Left,
                        PlacementTarget = sender,
                        MaxHeight = App.Window.Bounds.Height - 100,
                        VerticalOffset = 0
                    };
                    VMCallEntity attendee = sender.DataContext as VMCallEntity;
                    foreach (var clm in attendee.CallCLMKeyMessages)
                    {
                        await clm.SetThumbImage();
                    }
                    OpenCLMsControl clmsControl = new OpenCLMsControl(new VMOpenCLMsControl(attendee));

                    clmFlyout.Content = clmsControl;
                    clmFlyout.IsOpen = true;
                });
            }
        }
        public RelayCommand<Button> CommandOpenErrors
        {
            get
            {
                return new RelayCommand<Button>((Button sender) =>
                {
                    TortenexFlyout flyout = new TortenexFlyout()
                    {
                        IsOpen = false,
                        Placement = PlacementMode.Top,
                        PlacementTarget = sender,
                        MaxHeight = App.Window.Bounds.Height - 100
                    };

                    ListBox listBox = new ListBox
                    {
                        ItemContainerStyle = Application.Current.Resources["SampleListBoxItemStyleError"] as Style,
                        ItemTemplate = Application.Current.Resources["ErrorTemplate"] as DataTemplate,
                        Style = Application.Current.Resources["TortenexListBoxStyle"] as Style,
                        VerticalContentAlignment = VerticalAlignment.Stretch
                    };
                    VMCallEntity caller = sender.DataContext as VMCallEntity;
                    // Binds directly to the attendee's live Errors collection, so errors added
                    // later appear in the open flyout.
                    listBox.ItemsSource = caller.Errors;

                    flyout.Content = listBox;
                    flyout.IsOpen = true;
                });
            }
        }
        /// <summary>
        /// A null report leaves ChildVmCallReport null.
        /// </summary>
        public void InitChildVMCallReport(VMCallReport groupVM)
        {
            ChildVmCallReport = groupVM?.CreateChildCallVM(this, false, true);
        }

        /// <summary>
        /// Drops the child view model so the next signature action or open rebuilds it.
        /// </summary>
        internal void RefreshChildCallObjectives()
        {
            ChildVmCallReport = null;
        }

        /// <summary>
        /// Clears the receiver flag without the setter's rules, so neither the report nor Signee is
        /// touched. The SampleReceiver setter calls this on the previous receiver.
        /// </summary>
        internal void ClearSampleReceiver()
        {
            _receiver = false;
            RaisePropertyChanged("SampleReceiver");
            RaisePropertyChanged("SamplePillVisible");
        }

        /// <summary>
        /// Replaces the error list with a new empty collection and clears the entity reference
        /// without rerunning init().
        /// </summary>
        internal void CleanUpCloneReferences()
        {
            _errors = new ObservableCollection<string>();
            _entity = null;
        }

        /// <summary>
        /// Reloads per-attendee data from the attendee call in this order: details, key messages
        /// (skipped when fromSaveForLater), clickstreams, samples, signature date, CLM objectives
        /// and removability. Objectives come after key messages because they are filtered by the
        /// CLM presentations just loaded. Person accounts become sample receivers, and the child
        /// view model is dropped so it is rebuilt from the new data.
        /// </summary>
        internal void InitUniqueData(bool fromSaveForLater = false)
        {
            if (AttendeeCall == null || AttendeeCall.Call == null)
            {
                return;
            }

            _callDetails.Clear();
            foreach (CallDetail d in VMCallUtils.GetCallDetails(AttendeeCall.Call))
            {
                _callDetails.Add(d);
            }
            if (!fromSaveForLater)
            {
                loadCallKeyMessages();
            }
            loadCallClickstreams();
            loadCallSamples();
            loadSignature();
            loadCLMCallObjectives();
            InitEntityRemovable();
            if (IsPersonAccount)
            {
                SampleReceiver = true;
            }
            ChildVmCallReport = null;
        }

        /// <summary>
        /// Deleted call key messages are left out; the rest go into the CLM list or the plain list
        /// according to their key message.
        /// </summary>
        private void loadCallKeyMessages()
        {
            _callKeyMessages.Clear();
            _callCLMKeyMessages.Clear();
            var keyMessages = VMCallUtils.GetCallKeyMessages(AttendeeCall?.Call);
            foreach (var keyMessage in keyMessages)
            {
                if (!keyMessage.CallKey.IsDeleted)
                {
                    if (keyMessage.KeyMessage.IsCLMKeyMessage())
                    {
                        _callCLMKeyMessages.Add(keyMessage);
                    }
                    else
                    {
                        _callKeyMessages.Add(keyMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Adds only clickstreams whose id is not already present and never clears first, so
        /// repeated loads add no duplicates.
        /// </summary>
        private void loadCallClickstreams()
        {
            if (AttendeeCall?.Call == null)
            {
                return;
            }
            foreach (MCallClickstream clickStream in AttendeeCall.Call.GetChild("call_clickstreams__vr"))
            {
                if (_callClickstreams.FirstOrDefault(x => x.id == clickStream.id) == null)
                {
                    _callClickstreams.Add(clickStream);
                }
            }
        }

        /// <summary>
        /// Sorts the sample records by name, then files each non-deleted one by its product type.
        /// Each one gets the report's CallProduct for that product id, or a new wrapper when the
        /// report has none. Example: two sample__v records and one promotional__v record give two
        /// CallSamples, one promotion and a SampleCount of 2.
        /// </summary>
        private void loadCallSamples()
        {
            if (AttendeeCall?.Call == null)
            {
                return;
            }
            List<SObject> samples = AttendeeCall.Call.GetChild("call2_sample__vr");
            // Sorting by name here sets the order of every per-type list and of AllSamples.
            samples.Sort(SObject.CompareByName);
            _callSamples.Clear();
            _callAltSamples.Clear();
            _callBRCSamples.Clear();
            _callHVPromotions.Clear();
            _callPromotions.Clear();
            _callOtherSamples.Clear();
            _allSamples.Clear();
            int sampleCount = 0;
            foreach (MCallSample s in samples)
            {
                if (!s.IsDeleted)
                {
                    MProduct prod = RepoCallReports.GetCallProduct(s.product__v);
                    // Records whose product cannot be found, or whose product has no parent, are
                    // skipped entirely.
                    if (prod != null && prod.GetParentProduct() != null)
                    {
                        switch (prod.product_type__v)
                        {
                            case "sample__v":
                                CallProduct productForSample = null;
                                productForSample = CallReport.SampleProducts.FirstOrDefault(x => x.Product.id == prod.id);
                                if (productForSample == null)
                                {
                                    productForSample = new CallProduct()
                                    {
                                        Product = prod
                                    };
                                }
                                _callSamples.Add(CallReport.CreateCallSample(s, productForSample));
                                sampleCount++;
                                break;

                            case "alternative_sample__v":
                                CallProduct productForAltSample = null;
                                productForAltSample = CallReport.AltSampleProducts.FirstOrDefault(x => x.Product.id == prod.id);
                                if (productForAltSample == null)
                                {
                                    productForAltSample = new CallProduct()
                                    {
                                        Product = prod
                                    };
                                }
                                _callAltSamples.Add(CallReport.CreateCallSample(s, productForAltSample));
                                sampleCount++;
                                break;

                            case "brc__v":
                                CallProduct productForBRC = null;
                                productForBRC = CallReport.BRCProducts.FirstOrDefault(x => x.Product.id == prod.id);
                                if (productForBRC == null)
                                {
                                    productForBRC = new CallProduct()
                                    {
                                        Product = prod
                                    };
                                }
                                _callBRCSamples.Add(CallReport.CreateCallSample(s, productForBRC));
                                sampleCount++;
                                break;

                            case "promotional__v":
                                CallProduct productForPromotion = CallReport.PromoProducts.FirstOrDefault(x => x.Product.id == prod.id);
                                if (productForPromotion == null)
                                {
                                    productForPromotion = new CallProduct()
                                    {
                                        Product = prod
                                    };
                                }
                                _callPromotions.Add(CallReport.CreateCallSample(s, productForPromotion));
                                break;

                            case "high_value_promotional__v":
                                CallProduct productForHvpromotion = CallReport.HVPromoProducts.FirstOrDefault(x => x.Product.id == prod.id);
                                if (productForHvpromotion == null)
                                {
                                    productForHvpromotion = new CallProduct()
                                    {
                                        Product = prod
                                    };
                                }
                                _callHVPromotions.Add(CallReport.CreateCallSample(s, productForHvpromotion));
                                sampleCount++;
                                break;

                            default:
                                CallProduct productForOther = null;
                                productForOther = CallReport.OtherProducts.FirstOrDefault(x => x.Product.id == prod.id);
                                if (productForOther == null)
                                {
                                    productForOther = new CallProduct { Product = prod };
                                }
                                _callOtherSamples.Add(CallReport.CreateCallSample(s, productForOther));
                                break;
                        }
                    }
                }
            }

            // Promotional and other items get no entries in AllSamples. The header order here
            // (samples, BRC, alternative, high value) differs from the order of the switch above.
            insertToAllSamples(_callSamples, "sample__v");
            insertToAllSamples(_callBRCSamples, "brc__v");
            insertToAllSamples(_callAltSamples, "alternative_sample__v");
            insertToAllSamples(_callHVPromotions, "high_value_promotional__v");

            SampleCount = sampleCount;
        }
        /// <summary>
        /// An unsigned call gets an empty string rather than null, which IsRemovable and
        /// RequireSignature both treat as unsigned.
        /// </summary>
        private void loadSignature()
        {
            if (AttendeeCall?.Call != null && AttendeeCall.Call.signature_date__v != null)
            {
                SignatureDate = AttendeeCall.Call.signature_date__v.ToString();
            }
            else
            {
                SignatureDate = string.Empty;
            }
        }

        /// <summary>
        /// Adds a header item labelled with the product type's picklist label, followed by one item
        /// per sample. An empty list adds nothing.
        /// </summary>
        private void insertToAllSamples(IEnumerable<CallSample> samples, string productType)
        {
            if (samples.Count() > 0)
            {
                _allSamples.Add(new SampleItem(_metadataProvider.GetPicklistLabel(productType, "product__v", "product_type__v"), null));
                foreach (CallSample item in samples)
                {
                    _allSamples.Add(new SampleItem(string.Empty, item));
                }
            }
        }

        /// <summary>
        /// Copies account fields into the call for each configured pull-in field that exists on the
        /// call's record type. It is skipped in view mode and for entities that are not accounts.
        /// </summary>
        internal void InitZvodAccountFields(MCall call)
        {
            if (CallReport != null && (CallReport.IsViewMode()))
            {
                return;
            }

            if (_entity is MAccount accntEntity)
            {
                var fields = _metadataProvider.GetObjectTypeFields("call2__v", call.object_type__v).Select(field => field.Name).ToHashSet();
                foreach (KeyValuePair<string, string> field in _metadataProvider.GetCallFieldsPullinFromAccount().Where(field => fields.Contains(field.Key)))
                {
                    call.SetValueForPullInField(field.Key, accntEntity.GetValue(field.Value));
                }
            }
        }

        /// <summary>
        /// Copies parent address fields into the call, or writes each field's implicit default when
        /// the report has no call address or has AddressNone. It is skipped in view mode, for
        /// unique child reports, and for person accounts in group unique calls.
        /// </summary>
        internal void InitZvodParentAddrFields(MCall call)
        {
            if (CallReport != null && (CallReport.IsViewMode() || CallReport.IsGroupUniqueChild || (CallReport.IsGroupUnique && IsPersonAccount)))
            {
                return;
            }

            var fields = _metadataProvider.GetObjectTypeFields("call2__v", call.object_type__v).Select(field => field.Name).ToHashSet();

            foreach (KeyValuePair<string, string> field in _metadataProvider.GetCallFieldsPullinFromParentAddress().Where(field => fields.Contains(field.Key)))
            {
                if (CallReport is not null && CallReport.CallAddress is not null && CallReport.CallAddress != MAddress.AddressNone)
                {
                    call.SetValueForPullInField(field.Key, CallReport.CallAddress.GetValue(field.Value));
                }
                else
                {
                    Field field_description = _metadataProvider.GetFieldDefn("call2__v", field.Key, true);
                    call.SetValueForPullInField(field.Key, field_description.GetImplicitDefaultValue());
                }
            }
        }

        /// <summary>
        /// Same as the parent address step, but the values come from the report's ship-to address;
        /// only view mode skips it.
        /// </summary>
        internal void InitZvodShipToAddrFields(MCall call)
        {
            if (CallReport != null && CallReport.IsViewMode())
            {
                return;
            }

            var fields = _metadataProvider.GetObjectTypeFields("call2__v", call.object_type__v).Select(field => field.Name).ToHashSet();

            foreach (KeyValuePair<string, string> field in _metadataProvider.GetCallFieldsPullinFromShipToAddress().Where(field => fields.Contains(field.Key)))
            {
                if (CallReport is not null && CallReport.ShipToAddress is not null && CallReport.ShipToAddress != MAddress.AddressNone)
                {
                    call.SetValueForPullInField(field.Key, CallReport.ShipToAddress.GetValue(field.Value));
                }
                else
                {
                    Field field_description = _metadataProvider.GetFieldDefn("call2__v", field.Key, true);
                    call.SetValueForPullInField(field.Key, field_description.GetImplicitDefaultValue());
                }
            }
        }

        /// <summary>
        /// Copies fields from the TSF row for the call's territory and this entity, or writes each
        /// field's implicit default when no row exists. It needs a non-null entity.
        /// </summary>
        internal void InitZvodTSFFields(MCall call)
        {
            if (CallReport != null && CallReport.IsViewMode())
            {
                return;
            }
            MTSF tsf = RepoTSF.GetTSFRowWithCustomFields(CallReport.Call.territory__v, _entity.id);
            var fields = _metadataProvider.GetObjectTypeFields("call2__v", call.object_type__v).Select(field => field.Name).ToHashSet();

            foreach (KeyValuePair<string, string> field in _metadataProvider.GetCallFieldsPullinFromTSF().Where(field => fields.Contains(field.Key)))
            {
                if (tsf != null)
                {
                    call.SetValueForPullInField(field.Key, tsf.GetValue(field.Value));
                }
                else
                {
                    Field field_description = _metadataProvider.GetFieldDefn("call2__v", field.Key, true);
                    call.SetValueForPullInField(field.Key, field_description.GetImplicitDefaultValue());
                }
            }
        }

        /// <summary>
        /// Applies the four pull-in sources in a fixed order: account, parent address, ship-to
        /// address, then TSF.
        /// </summary>
        internal void InitPullInFields(MCall call)
        {
            InitZvodAccountFields(call);
            InitZvodParentAddrFields(call);
            InitZvodShipToAddrFields(call);
            InitZvodTSFFields(call);
        }
        /// <summary>
        /// Writes this attendee into a call: the attendee type, the lookup and reference for its
        /// kind of entity, entity_reference_id__v, and the display name when that field is blank.
        /// The medical event comes from the report's call, otherwise from the parent call for a
        /// unique child, otherwise it is cleared; em_event__v is cleared in every case. It needs a
        /// non-null entity.
        /// </summary>
        internal void InitEntityFieldsInCall(MCall call)
        {
            if (call == null)
            {
                return;
            }
            call.attendee_type__v = EntityType.ToEntityValue();
            switch (EntityType)
            {
                case eCallEntityType.Group_Account:
                case eCallEntityType.Person_Account:
                    call.account__v = _entity.id;
                    call.References["account__vr"] = _entity;
                    break;
                case eCallEntityType.Contact:
                    call.person__v = _entity.id;
                    call.References["person__vr"] = _entity;
                    break;
                case eCallEntityType.User:
                    call.user__v = _entity.id;
                    call.References["user__vr"] = _entity;
                    break;
                case eCallEntityType.Event:
                    call.medical_event__v = _entity.id;
                    call.References["medical_event__vr"] = _entity;
                    break;
            }
            call.entity_reference_id__v = _entity.id;

            // A display name already on the call is kept.
            if (string.IsNullOrWhiteSpace(call.entity_display_name__v))
            {
                call.entity_display_name__v = DisplayName;
            }

            if (!string.IsNullOrEmpty(CallReport.Call.medical_event__v))
            {
                call.medical_event__v = CallReport.Call.medical_event__v;
            }
            else if (CallReport.IsGroupUniqueChild && CallReport.ParentVM?.Call?.medical_event__v.IsSomething(true) == true)
            {
                call.medical_event__v = CallReport.ParentVM.Call.medical_event__v;
            }
            else
            {
                call.medical_event__v = null;
            }
            call.em_event__v = null;
        }

        /// <summary>
        /// Loads account data for editing. Addresses come first because initCanSample reads them,
        /// followed by sampling eligibility, restricted products and TSF products. Medical events
        /// and other object types load nothing here.
        /// </summary>
        private void initForEdit()
        {
            if (CallReport.VMState == eObjectState.View ||
                _entity == null)
            {
                return;
            }

            switch (_entity.SObjName)
            {
                case "account__v":
                    initAccountAddress();
                    initCanSample();
                    initRestrictedProducts();
                    InitAllowedProductsOnTSF();
                    break;
                case "medical_event__v":
                    break;
            }
        }
        /// <summary>
        /// Applies only to person accounts while opt-in consent is active. In group unique calls a
        /// valid opt-in hides the status display, and an invalid one shows the status but hides the
        /// opt-in button.
        /// </summary>
        public void InitSampleOptInStatus()
        {
            if (CallReport.IsSampleOptInConsentActive && _entity is MAccount account && account.ispersonaccount__v)
            {
                SampleOptInStatusVM = new VMSampleOptInStatus(account.id, account.object_type__v, CallReport);

                if (CallReport.IsGroupUnique)
                {
                    //status when record is invalid
                    if (SampleOptInStatusVM.HasValidSampleOptIn)
                    {
                        SampleOptInStatusVM.ShowSampleOptInConsentStatus = false;
                    }
                    else
                    {
                        SampleOptInStatusVM.ShowSampleOptInConsentStatus = true;
                        SampleOptInStatusVM.ShowSampleOptInButton = false;
                    }
                }
            }
        }

        /// <summary>
        /// Splits on ';;', drops empty pieces and trims the rest. Example: 'A ;; B;;' gives 'A' and
        /// 'B'.
        /// </summary>
        private void initRestrictedProducts()
        {
            if (_entity is not MAccount account)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(account.restricted_products__v))
            {
                string[] products = account.restricted_products__v.Split(new string[] { ";;" }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (string p in products)
                {
                    _restrictedProducts.Add(p.Trim());
                }
            }
        }

        /// <summary>
        /// Cleared and refilled on each call from the TSF row for the call's territory. Entries are
        /// not trimmed, so 'A ;; B' stores 'A ' and ' B'.
        /// </summary>
        internal void InitAllowedProductsOnTSF()
        {
            _allowedProductsOnTSF.Clear();
            AccountTSF = RepoTSF.GetTSFRow(CallReport.Call.territory__v, _entity.id);
            if (AccountTSF != null && !string.IsNullOrEmpty(AccountTSF.allowed_products__v))
            {
                string[] products = AccountTSF.allowed_products__v.Split(new string[] { ";;" }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (string p in products)
                {
                    _allowedProductsOnTSF.Add(p);
                }
            }
        }

        /// <summary>
        /// Sets the invitation label and flag from sent email records for this account. Child calls
        /// use the parent report. Nothing changes unless the attendee is an attending account, a
        /// remote meeting is scheduled, and a send-email record type exists for the meeting kind.
        /// AttendeeCall must be set.
        /// </summary>
        internal void UpdateInvitationStatus()
        {
            VMCallReport vmCallReport = CallReport.IsChildCallMode ? CallReport.ParentVM : CallReport;
            if (vmCallReport == null || !IsAccount || !Attending || vmCallReport.RemoteMeetingVM?.RemoteMeeting?.scheduled_datetime__v == null || vmCallReport.Call.RemoteMeetingType == RemoteMeetingType.NONE)
            {
                return;
            }

            var sendEmailType = vmCallReport.Call.RemoteMeetingType == RemoteMeetingType.RemoteMeeting ?
                                    ApprovedEmailUtils.GetSendEmailRecordType(ApprovedEmailEntryPoint.RemoteMeeting) :
                                    ApprovedEmailUtils.GetSendEmailRecordType(ApprovedEmailEntryPoint.MSTeams);
            if (string.IsNullOrEmpty(sendEmailType))
            {
                return;
            }

            string id = AttendeeCall.Call.id;
            string mobileId = AttendeeCall.Call.mobile_id__v;
            // An empty mobile id is replaced by the call id, so the mobile id clauses then repeat
            // the id clauses.
            if (string.IsNullOrEmpty(mobileId))
            {
                mobileId = id;
            }

            //A sent email might be recorded online instead of on the mobile client, so the call id of
            //the sent email might not always match the mobile id of the call.
            //The filter also includes the mobile id to avoid missing sent email records.
            string query =
                $"(related_transaction_id__v" +
                    $" = '{EscapeSqlValue(id)}'" +
                        $" OR call2__v = '{EscapeSqlValue(id)}'" +
                        $" OR related_transaction_id__v = '{EscapeSqlValue(mobileId)}'" +
                        $" OR call2__v = '{EscapeSqlValue(mobileId)}')" +
                $" AND object_type__v" +
                    $" = '{EscapeSqlValue(sendEmailType)}'" +
                $" AND capture_datetime__v" +
                    $" > '{LocalizationUtils.convertSourceDatetimeToDBString(vmCallReport.RemoteMeetingVM.RemoteMeeting.scheduled_datetime__v)}'" +
                $" AND account__v" +
                    $" = '{EscapeSqlValue(Account.id)}'" +
                $" AND sent_email_status__v" +
                    $" IN ('{MSentEmail.STATUS_SAVED}'," +
                        $"'{MSentEmail.STATUS_DELIVERED}'," +
                        $"'{MSentEmail.STATUS_SENT}'," +
                        $"'{MSentEmail.STATUS_SCHEDULED}'," +
                        $"'{MSentEmail.STATUS_PENDING}'," +
                        $"'{MSentEmail.STATUS_GROUP}'," +
                        $"'{MSentEmail.STATUS_BOUNCED}'," +
                        $"'{MSentEmail.STATUS_FAILED}'," +
                        $"'{MSentEmail.STATUS_DROPPED}')";
            // Each value inserted into the filter goes through EscapeSqlValue, which doubles
            // single quotes, so O'Neil becomes O''Neil. Only emails captured after the scheduled
            // meeting time and still in one of the listed statuses count.
            List<MSentEmail> sentEmails = DataServiceUtils.GetObjectsByQuery("sent_email__v", new HashSet<string> { "sent_email_status__v", "capture_datetime__v" }, query).Cast<MSentEmail>().ToList();

            if (sentEmails.Count == 0)
            {
                InvitedLabel = $"{MessageManager.getMessageCatalogWithDefault("NOT_INVITED", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Not Invited")}";
                HasInvite = false;
            }
            else
            {
                // The latest capture decides, and records with no capture time sort as the oldest.
                // A latest email that bounced, dropped or failed shows 'Not Invited' with its
                // status label, even if an earlier one was delivered.
                MSentEmail invitation = sentEmails.MaxBy(x => x.capture_datetime__v ?? DateTime.MinValue);
                if (invitation.sent_email_status__v == MSentEmail.STATUS_BOUNCED
                    || invitation.sent_email_status__v == MSentEmail.STATUS_DROPPED
                    || invitation.sent_email_status__v == MSentEmail.STATUS_FAILED)
                {
                    Field fieldDefn = _metadataProvider.GetFieldDefn(invitation.SObjName, "sent_email_status__v", true);
                    string status = ValueFormatter.ValueToPicklistLabel(invitation.sent_email_status__v, fieldDefn);
                    InvitedLabel = $"{MessageManager.getMessageCatalogWithDefault("NOT_INVITED", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Not Invited")}" +
                                                        $"({status})";
                    HasInvite = false;
                }
                else
                {
                    InvitedLabel = $"{MessageManager.getMessageCatalogWithDefault("INVITED", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Invited")}";
                    HasInvite = true;
                }
            }
        }

        /// <summary>
        /// A null value stays null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Ship-to locations are the non-person accounts that LoadSOIAHAccounts returns for this
        /// account. They load only for account entities when the report's Samples_sbl setting is on
        /// and call2__v has a ship_to_location__v field; otherwise the list stays empty.
        /// </summary>
        internal void InitAccountShipToLocations()
        {
            _shipToLocations.Clear();
            if (Entity?.SObjName == "account__v" && CallReport.Samples_sbl &&
                _metadataProvider.GetObjectField("ship_to_location__v", "call2__v", true) != null)
            {
                HashSet<string> soiahAccountIds = new HashSet<string>();
                RepoCallReports.LoadSOIAHAccounts(Entity.id, soiahAccountIds);
                List<MAccount> accounts = RepoCallReports.LoadAccountDetailWAddresses(soiahAccountIds);
                foreach (MAccount account in accounts)
                {
                    if (!account.ispersonaccount__v)
                    {
                        _shipToLocations.Add(account);
                    }
                }
            }
        }
        /// <summary>
        /// Sets the display name and entity type from the entity's object. Accounts use
        /// formatted_name__v and fall back to name__v, and users use last-name-first. Then, in a
        /// view-mode child call, only account addresses load; otherwise initForEdit runs, which
        /// itself does nothing in view mode.
        /// </summary>
        private void init()
        {
            if (_entity == null)
            {
                return;
            }

            switch (_entity.SObjName)
            {
                case "account__v":
                    var account = _entity as MAccount;
                    _displayName = account.formatted_name__v;
                    if (string.IsNullOrEmpty(_displayName))
                    {
                        _displayName = account.name__v;
                    }
                    EntityType = account.ispersonaccount__v ? eCallEntityType.Person_Account : eCallEntityType.Group_Account;
                    break;
                case "person__sys":
                    EntityType = eCallEntityType.Contact;
                    _displayName = _entity.name__v;
                    break;
                case "user__sys":
                    EntityType = eCallEntityType.User;
                    MUser user = _entity as MUser;
                    _displayName = user.LastNameFirstName;
                    break;
                case "medical_event__v":
                    EntityType = eCallEntityType.Event;
                    _displayName = _entity.name__v;
                    break;
            }

            if (CallReport.VMState == eObjectState.View && CallReport.IsChildCallMode)
            {
                if (_entity.SObjName == "account__v")
                {
                    initAccountAddress();
                }
            }
            else
            {
                initForEdit();
            }
        }

        /// <summary>
        /// Removable only with no signature date and no remote request uuid.
        /// </summary>
        private bool IsRemovable()
        {
            return string.IsNullOrEmpty(_signatureDate) && !HasSignatureUUIDPopulated;
        }

        /// <summary>
        /// Reloads the account's addresses. includeForCallLocation is false only for a
        /// call-location attendee while EnableMyScheduleCallLocation is on. With no entity or
        /// report the list is left empty.
        /// </summary>
        private void initAccountAddress()
        {
            _addresses.Clear();
            if (_entity == null || CallReport == null)
            {
                return;
            }

            bool includeForCallLocation = !_isCallLocation || !CallReport.EnableMyScheduleCallLocation;
            List<MAddress> accntAddr = RepoAddress.GetAccountAddresses(_entity.id, RepoAddress.GetAddressFields(), includeForCallLocation);
            foreach (MAddress accntAd in accntAddr)
            {
                // With neither Samples_nsl nor Samples_nslns on, an expired license marks the
                // address's sample status Invalid, in memory only.
                if (!CallReport.Samples_nsl && !CallReport.Samples_nslns && accntAd.IsLicenseExpired())
                {
                    accntAd.sample_status__v = "Invalid";
                }
                _addresses.Add(accntAd);
            }

            //Parent address might have been inactivated or deleted after the "parent_address__v" 
            //of the call was populated from it, regardless it should still be displayed in the 
            //list of address in  Address Column of the Attendees Grid, and also in the "parent_address__v"
            //drop down of the Call Report Page.
            if (_entity.id == CallReport.Call.account__v && !string.IsNullOrEmpty(CallReport.Call.parent_address__v)
                && !CallReport.IsChildCallMode && !CallReport.IsChildCallModeForSwap && Addresses.FirstOrDefault(x => x.id == CallReport.Call.parent_address__v) == null)
            {
                // Added only for the main account of a parent call whose parent address is missing
                // from the loaded list; if the repository returns null, nothing is added.
                MAddress callAddress = RepoAddress.GetCallAddress(CallReport.Call.parent_address__v);
                if (callAddress != null)
                {
                    _addresses.Add(callAddress);

                    //Re-sort the addresses at the end
                    _addresses.Sort(SObject.CompareByName);
                }
            }
        }
        /// <summary>
        /// Only person accounts are evaluated; the rest keep the current value, which starts true.
        /// In a person call on this same account, sampling depends on Samples_npdma or the call
        /// address license. In group calls, Attendees_NoSample blocks it; when the card license
        /// check applies, any address whose license is valid to sample allows it, and with no
        /// addresses the value is left as it was. It writes the field directly, so no notice is
        /// raised and SampleReceiver is not cleared.
        /// </summary>
        private void initCanSample()
        {
            if (IsPersonAccount)
            {
                // CallReport.Entity is the report's own attendee, so this branch applies only when
                // this attendee is that entity.
                if ((CallReport.IsPersonCall()) && (_entity.id == CallReport.Entity.Entity.id))
                {
                    _canSample = (CallReport.Samples_npdma || CallReport.CallAddress.IsLicenseValidToSample());
                }
                if (CallReport.IsGroupCall())
                {
                    if (CallReport.Attendees_NoSample)
                    {
                        _canSample = false;
                    }
                    else if (CallReport.EnableSampleCardLicenseCheck || !_metadataProvider.IsFieldOnEditLayout("call2__v", CallReport.RecordTypeId, "sample_card__v"))
                    {
                        foreach (MAddress addr in _addresses)
                        {
                            _canSample = CallReport.Samples_npdma || addr.IsLicenseValidToSample();
                            if (_canSample)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        _canSample = true;
                    }
                }
            }
        }

        /// <summary>
        /// Child and mass detail reports copy the parent call's territory. Otherwise an
        /// Account.territory__v parameter wins when it is present and non-null, and a parameter
        /// present with a null value leaves the territory unchanged. Without the parameter, the
        /// first of the user's territories for this account is used, if there is one.
        /// </summary>
        public void initTerritory()
        {
            if (_entity == null)
            {
                return;
            }
            object param = null;
            if (CallReport.IsChildCallMode || CallReport.IsMassDetailMode)
            {
                CallReport.Call.territory__v = CallReport.ParentVM.Call.territory__v;
                return;
            }
            if (CallReport.Parameters.TryGetValue("Account.territory__v", out param))
            {
                if (param != null)
                {
                    CallReport.Call.territory__v = param as string;
                }
            }
            else
            {
                bool showTerritory = _metadataProvider.IsFieldOnEditLayout("call2__v", CallReport.Call.object_type__v, "territory__v");
                List<ITerritoryObject> territories = RepoTerritory.GetAccountTerritoriesForUser(_entity.id, showTerritory);
                if (territories.Count > 0)
                {
                    CallReport.Call.territory__v = territories[0].Name;
                }
            }
        }

        /// <summary>
        /// Checked in order. An invalid sample send status rejects; Samples_npdma accepts. In nsl
        /// or nslns modes, a call whose only controlled samples are BRC accepts unless a dual
        /// license check is on, and otherwise the license decides. Outside those modes, controlled
        /// BRC samples need a DEA address with valid status and a DEA number, a valid CDS when the
        /// state requires one, and a license under a dual check. Other samples need a valid CDS
        /// when the state's non-controlled setting asks for it, plus a valid license.
        /// </summary>
        internal bool IsValidShipToAddress(MAddress addr, bool hasControlledBRCCallSample, bool onlyHasControlledBRC)
        {
            if (!addr.IsSampleSendStatusValid())
            {
                return false;
            }
            if (CallReport.Samples_npdma)
            {
                return true;
            }
            if (CallReport.Samples_nsl || CallReport.Samples_nslns)
            {
                if (onlyHasControlledBRC && !CallReport.DualLicenseCheck)
                    return true;

                return addr.IsLicenseValidToSample();
            }

            bool cdsNonControlled = VMCallUtils.GetCdsNonControlledSetting(addr.state_province__v);
            if (hasControlledBRCCallSample)
            {
                bool stateSetting = VMCallUtils.GetStateControlledSubstanceCDSSetting(addr.state_province__v);
                if (!addr.dea_address__v || addr.dea_status__v != "valid__v" || string.IsNullOrEmpty(addr.dea__v))
                {
                    return false;
                }
                if (cdsNonControlled || stateSetting)
                {
                    if (addr.cds_status__v != "valid__v")
                    {
                        return false;
                    }
                }
                return !CallReport.DualLicenseCheck || addr.IsLicenseValidToSample();
            }
            if (cdsNonControlled)
            {
                if (addr.cds_status__v != "valid__v")
                {
                    return false;
                }
            }
            return addr.IsLicenseValidToSample();
        }

        /// <summary>
        /// An empty name is allowed. An empty TSF list allows everything, a list containing 'NO
        /// PRODUCTS' allows nothing, and otherwise the name must be listed. Example: with the list
        /// {A, B}, 'A' passes and 'C' does not.
        /// </summary>
        internal bool IsProductAllowedOnTSF(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return true;
            }
            return _allowedProductsOnTSF.Count == 0 || (!_allowedProductsOnTSF.Contains(NO_PRODUCTS) && _allowedProductsOnTSF.Contains(name));
        }

        /// <summary>
        /// Runs only the configurable rule checks, for a group unique person account outside mass
        /// detail mode; messages are added without duplicates.
        /// </summary>
        internal void ValidateRules()
        {
            if (CallReport.IsGroupUnique && IsPersonAccount && !CallReport.IsMassDetailMode)
            {
                foreach (string s in VMCallUtils.ValidateKeyMessagesRule(CallReport, _callCLMKeyMessages, _callKeyMessages, _callDetails, AttendeeCall?.Call))
                {
                    AddRecordError(s);
                }
                foreach (string s in VMCallUtils.ValidateDetailsRules(AttendeeCall?.Call, CallDetails))
                {
                    AddRecordError(s);
                }
            }
        }

        /// <summary>
        /// Clears Errors and rebuilds them: restricted detail products, CLM segment and product
        /// restrictions for accounts, and restricted sample products. Group unique person accounts
        /// then get the full child-call checks. Child-call reports of person accounts check the
        /// parent's child-only fields. Returns true when no error remains.
        /// </summary>
        internal bool Validate(bool runValidationRules)
        {
            Errors.Clear();
            foreach (CallDetail d in CallDetails)
            {
                string prod = d.Product.name__v;
                // A restricted product that was already detailed in a signed call is not reported.
                if (IsProductRestricted(prod) && !CallReport.DetailProductsInSignedCall.Contains(d.Product.id))
                {
                    Errors.Add(CallReportMessageManager.GetRestrictDetailMessage(DisplayName, prod));
                }
            }
            if (IsAccount)
            {
                foreach (CallKeyMessage km in CallCLMKeyMessages)
                {
                    if (!VMCLM.IsSegmentValidForAccount(Entity as MAccount, km.KeyMessage))
                    {
                        Errors.Add(
                           MessageManager.getMessageCatalogWithDefault
                           (
                               MessageCatalogConstants.MSG_CLM_RESTRICTED_SEGMENT_PRESENTATION,
                               MessageCatalogConstants.MSG_CAT_CLM,
                               "{0} is not in the appropriate segment(s) and therefore cannot view this presentation.",
                               Entity.name__v
                           )
                        );
                    }
                    if (km.KeyMessage.HasProducts())
                    {
                        foreach (string prod in km.KeyMessage.GetProductNames())
                        {
                            if (IsProductRestricted(prod))
                            {
                                Errors.Add(
                                    MessageManager.getMessageCatalogWithDefault
                                    (
                                        MessageCatalogConstants.MSG_CALLREPORT_RESTRICT_PRESENTATION,
                                        MessageCatalogConstants.MSG_CAT_CALLREPORT,
                                        "{0} is unable to be presented the product {1} in presentation {2}",
                                        Entity.name__v,
                                        prod,
                                        ""
                                    )
                                );
                                // Each key message yields at most one message, for its first
                                // restricted product.
                                break;
                            }
                        }
                    }
                }
            }
            // Receivers and non-person attendees are checked against all of the report's samples.
            // A person account that is not the receiver is checked only against promotions and
            // other items assigned to it.
            if (SampleReceiver || !IsPersonAccount)
            {
                foreach (CallSample sample in CallReport.CallBRCSamples)
                {
                    validateCallSampleProduct(sample);
                }
                // Union drops duplicates, so a sample found in two lists is checked once.
                foreach (CallSample sample in CallReport.CallSamples.Union(CallReport.CallAltSamples).Union(CallReport.CallHVPromotions))
                {
                    validateCallSampleProduct(sample);
                }
            }
            foreach (CallSample sample in CallReport.CallPromotions)
            {
                if ((sample.Sample.account__v == _entity.id) || !IsPersonAccount)
                {
                    validateCallSampleProduct(sample);
                }
            }
            foreach (CallSample sample in CallReport.CallOtherSamples)
            {
                if ((sample.Sample.account__v == _entity.id) || !IsPersonAccount)
                {
                    validateCallSampleProduct(sample);
                }
            }

            if (CallReport.IsGroupUnique)
            {
                if (IsPersonAccount && !CallReport.IsMassDetailMode)
                {
                    if (AttendeeCall?.Call != null)
                    {
                        ValidateMedicalDiscussionRequired();
                        validateSampleCardReasonRequiredField();
                        validateChildOnlyRequiredFields(CallReport.ChildVMFields);

                        // Card formats are checked on submit, or on save when samples are
                        // processed on save.
                        if (CallReport.CommandName == KnownCommand.Submit || (CallReport.CommandName == KnownCommand.Save && CallReport.EnableSamplesOnSave))
                        {
                            ValidateCardRegex(AttendeeCall.Call.sample_send_card__v, TortenexSettings.GetTextWithDefault("sample_send_card_reg_express__v", string.Empty), MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SAMPLE_SEND_CARD_ERROR_MESSAGE, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Sample send card value is not in the proper format."));
                            ValidateCardRegex(AttendeeCall.Call.sample_card__v, TortenexSettings.GetTextWithDefault("sample_card_reg_express__v", string.Empty), MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SAMPLE_CARD_ERROR_MESSAGE, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Sample card value is not in the proper format."));
                        }

                        //The unique child call takes the parent call date when call_date__v is not explicitly set on the child call
                        if (!AttendeeCall.Call.call_date__v.HasValue)
                        {
                            AttendeeCall.Call.call_date__v = CallReport.Call.call_date__v;
                        }

                        ValidateCallDate(AttendeeCall.Call.call_date__v);
                        // When the datetime falls on a different day from the date, or the date is
                        // missing, the datetime's day is validated as well.
                        if (AttendeeCall.Call.call_datetime__v != null &&
                            (AttendeeCall.Call.call_date__v == null || ((DateTime)AttendeeCall.Call.call_date__v).Date.CompareTo(((DateTime)AttendeeCall.Call.call_datetime__v).Date) != 0)
                            )
                        {
                            ValidateCallDate(((DateTime)AttendeeCall.Call.call_datetime__v).Date);
                        }

                        if (runValidationRules)
                        {
                            foreach (string s in VMCallUtils.ValidateKeyMessagesRule(CallReport, _callCLMKeyMessages, _callKeyMessages, _callDetails, AttendeeCall.Call))
                            {
                                AddRecordError(s);
                            }
                        }
                        foreach (string s in VMCallUtils.ValidateKeyMessages(CallReport, _callCLMKeyMessages, _callKeyMessages, _callDetails, AttendeeCall.Call))
                        {
                            AddRecordError(s);
                        }
                        if (runValidationRules)
                        {
                            foreach (string s in VMCallUtils.ValidateDetailsRules(AttendeeCall.Call, CallDetails))
                            {
                                AddRecordError(s);
                            }
                        }
                        foreach (string s in VMCallUtils.ValidateDetails(CallReport, CallDetails))
                        {
                            AddRecordError(s);
                        }
                        foreach (string s in ValidateRequireProductDiscussion())
                        {
                            AddRecordError(s);
                        }
                        foreach (string s in validateCallDiscussions())
                        {
                            AddRecordError(s);
                        }
                        string validation = SampleVM.ValidateSupervisingRequired(false);
                        if (!string.IsNullOrEmpty(validation))
                        {
                            AddRecordError(validation);
                        }
                        SampleVM.Validate(false);
                    }
                }
            }
            else if(CallReport.IsChildCallMode && CallReport.ParentVM != null && IsPersonAccount)
                validateChildOnlyRequiredFields(CallReport.ParentVM.ChildVMFields);
            
            return Errors.Count == 0;
        }

        /// <summary>
        /// Requires the configured number of medical discussions, 0 when the setting is absent,
        /// through the validator. A failure adds the validator's message.
        /// </summary>
        private bool ValidateMedicalDiscussionRequired()
        {
            if (_medicalDiscussionRequiredValidator == null)
            {
                _medicalDiscussionRequiredValidator = ServiceLocator.Current.GetInstance<ICallReportMedicalDiscussionRequiredValidator>();
            }

            var numberOfMDRequired = TortenexSettings.GetIntegerWithDefault("require_medical_discussions__v", string.Empty, string.Empty, 0, "tortenex_settings__v");
            string errorMessage;
            bool isValid = _medicalDiscussionRequiredValidator.ValidateAttendee(this, numberOfMDRequired, out errorMessage);
            if (!isValid)
            {
                AddRecordError(errorMessage);
                return false;
            }

            return true;
        }

        /// <summary>
        /// When the unique child sample reason is required and a sample card or sample send card is set,
        /// validates that sample_card_reason__v is selected on submit, or on save when samples are processed on save.
        /// </summary>
        private void validateSampleCardReasonRequiredField()
        {
            var isSampleCardReasonRequired = false;
            var attendeePageControl = CallReport.DescrPageControl as DescribeCallPageConfig;
            if (attendeePageControl != null)
            {
                isSampleCardReasonRequired = attendeePageControl.UniqueChildSampleReasonRequired;
            }

            if (!isSampleCardReasonRequired)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(AttendeeCall?.Call?.sample_card__v) && string.IsNullOrWhiteSpace(AttendeeCall?.Call?.sample_send_card__v))
            {
                return;
            }

            if (CallReport.CommandName != KnownCommand.Submit && (CallReport.CommandName != KnownCommand.Save || !CallReport.EnableSamplesOnSave))
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(AttendeeCall?.Call?.sample_card_reason__v))
            {
                return;
            }

            string label = _metadataProvider.GetFieldDefn("call2__v", "sample_card_reason__v", true).Label;
            var error = $"{label}: {MessageManager.ErrFieldRequired}";
            AddRecordError(error);
        }

        /// <summary>
        /// Skips when IsNothing reports the card text or the pattern as empty. IsMatch searches
        /// anywhere in the text unless the pattern is anchored, so the pattern '[0-9]{4}' accepts
        /// 'AB1234'.
        /// </summary>
        private void ValidateCardRegex(string cardText, string regexString, string errorMessage)
        {
            if (cardText.IsNothing(false) || regexString.IsNothing(true))
            {
                return;
            }

            var rx = new System.Text.RegularExpressions.Regex(regexString);
            var isValid = rx.IsMatch(cardText);
            if (!isValid)
            {
                AddRecordError(errorMessage);
            }
        }

        /// <summary>
        /// Runs only on submit, or on save when samples are validated on save. A missing date or a
        /// date after today adds an error and stops. The comparison is against today at midnight,
        /// so a value later today that has a time part counts as future.
        /// </summary>
        internal void ValidateCallDate(DateTime? callDate)
        {
            if (CallReport.CommandName == KnownCommand.Submit || (CallReport.CommandName == KnownCommand.Save && SampleVM.ValidateSampleOnSave()))
            {
                if (!callDate.HasValue)
                {
                    Errors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_CALL_DATE_ERROR, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Please verify that the Call Date is set to the current Date."));
                    return;
                }
                if (callDate.Value.CompareTo(System.DateTime.Today) > 0)
                {
                    Errors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_FUTURE_DATE, MessageCatalogConstants.MSG_CAT_TABLET, "You cannot submit a call with a future date."));
                    return;
                }

                validateCallDateLimit(callDate.Value);
            }
        }

        /// <summary>
        /// A call must be submitted by the configured day of the following month. Example: with the
        /// setting '2,10' and a call on 15 January, the window month is 2 and the deadline is 10
        /// February 23:59:59 of the same year; after that, an error names the deadline and
        /// 'January'. December calls use month 1 of the next year, and a day past the month's end
        /// is capped, so 31 becomes 28 or 29 for February.
        /// </summary>
        private void validateCallDateLimit(DateTime callDate)
        {
            var submissionWindowDict = GetCallDateSubmissionDict();
            var submissionWindowMonth = callDate.Month < 12 ? callDate.Month + 1 : 1;
            if (submissionWindowDict.ContainsKey(submissionWindowMonth) && submissionWindowDict[submissionWindowMonth] > 0)
            {
                var deadlineYear = submissionWindowMonth == 1 ? callDate.Year + 1 : callDate.Year;
                var submissionDeadline = new DateTime(deadlineYear, submissionWindowMonth, Math.Min(submissionWindowDict[submissionWindowMonth], DateTime.DaysInMonth(deadlineYear, submissionWindowMonth)), 23, 59, 59);
                if (submissionDeadline < DateTime.Now)
                {
                    var lastDayOfSubmissionMonth = LocalizationUtils.DateToString(submissionDeadline, LocalizationUtils.Culture);
                    var callDateMonth = callDate.ToString("MMMM", LocalizationUtils.Culture);
                    Errors.Add(MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_CALL_SUBMISSION_MONTHLY_WINDOW_ERROR, MessageCatalogConstants.MSG_CAT_CALLREPORT, lastDayOfSubmissionMonth, callDateMonth));
                    return;
                }
            }
        }

        /// <summary>
        /// Parses 'month,day;month,day' into a map. Malformed or out-of-range entries are skipped,
        /// and a later entry for a month replaces an earlier one. Example: '1,5;2,40;2,10' gives
        /// {1:5, 2:10}, and an empty setting gives an empty map, which means no deadline.
        /// </summary>
        private Dictionary<int, int> GetCallDateSubmissionDict()
        {
            var settingValue = TortenexSettings.GetTextWithDefault("call_submission_monthly_window__v", string.Empty);
            var settingWindows = new Dictionary<int, int>();
            if (string.IsNullOrEmpty(settingValue))
            {
                return settingWindows;
            }
            foreach (var setting in settingValue.Split(";"))
            {
                if (!string.IsNullOrEmpty(setting))
                {
                    var settingData = setting.Split(",");
                    // Exactly two parts are required, so '2,10,5' is skipped.
                    if (settingData.Length == 2 && int.TryParse(settingData[0], out int month) && int.TryParse(settingData[1], out int day))
                    {
                        // The day is only range-checked to 31 here. A day that does not exist in
                        // the target month, such as 31 for month 4, is capped to that month's
                        // last day in validateCallDateLimit.
                        if (month >= 1 && month <= 12 && day >= 1 && day <= 31)
                        {
                            settingWindows[month] = day;
                        }
                    }
                }
            }
            return settingWindows;
        }

        /// <summary>
        /// Checks the parent product's name against the restrictions. Samples without a product or
        /// a parent product are skipped, and a product already sampled in a signed call is not
        /// reported.
        /// </summary>
        private void validateCallSampleProduct(CallSample item)
        {
            if (item.Product == null || item.Product.Product == null)
            {
                return;
            }

            MProduct product = item.Product.Product.GetParentProduct();
            if (product == null)
            {
                return;
            }

            string productName = product.name__v;
            if (IsProductRestricted(productName) && !CallReport.SampleProductsInSignedCall.Contains(item.Product.Product.id))
            {
                Errors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_RESTRICT_DROPPED_PRODUCT, MessageCatalogConstants.MSG_CAT_CALLREPORT, "{0} is unable to receive the selected product {1}", DisplayName, productName));
            }
        }

        /// <summary>
        /// For each child-only field except business_account__v, dependent picklists are first
        /// refreshed for the controlling value on the attendee call. Then a required field with no
        /// value adds an error, unless the report says that field's picklist is empty.
        /// </summary>
        private void validateChildOnlyRequiredFields(HashSet<VMField> childonlyVMFields)
        {
            if (childonlyVMFields == null)
            {
                return;
            }
            foreach (VMField item in childonlyVMFields)
            {
                var fieldName = item.DescribeControl.GetFieldName();
                //business name is special case that only apply to one-off
                if (fieldName != "business_account__v")
                {
                    if (item.DescribeControl.ControllingField != null)
                    {
                        Field fieldDef = item.DescribeControl.DefnField;
                        string controllingVal = string.Empty;
                        // A blank controlling field name leaves the controlling value empty.
                        if (fieldDef.ControllingField.IsSomething(true))
                        {
                            controllingVal = (AttendeeCall?.Call?.GetValue(fieldDef.ControllingField))?.ToString() ?? string.Empty;
                        }
                        item.UpdatePicklistFieldMetadata(controllingVal, "call2__v", AttendeeCall?.Call?.object_type__v);
                    }

                    if (item.IsRequired && !HasRequiredValue(fieldName) && !CallReport.IsPicklistEmpty(fieldName))
                    {
                        Errors.Add(item.DescribeControl.Label + ": " + MessageManager.ErrFieldRequired);
                    }
                }
            }
        }

        /// <summary>
        /// Compares discussions with the detail by product key; an empty list gives false.
        /// </summary>
        private bool RequireDiscussionExist(CallDetail detail, List<MCallDiscussion> discussions)
        {
            foreach (MCallDiscussion discussion in discussions)
            {
                if (discussion.ProductKey == detail.Product.ProductKey)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// On submit only, collects the products marked require_discussion__v 'yes__v' that have no
        /// discussion, and reports them in one combined message. Without a report, or in mass
        /// detail mode, it returns an empty set. The details come fresh from the attendee call, not
        /// from CallDetails.
        /// </summary>
        private ISet<string> ValidateRequireProductDiscussion()
        {
            HashSet<string> errors = new HashSet<string>();
            if (AttendeeCall?.Attendee?.CallReport == null || AttendeeCall.Attendee.CallReport.IsMassDetailMode)
            {
                return errors;
            }

            if (AttendeeCall.Attendee.CallReport.CommandName == KnownCommand.Submit)
            {
                List<MCallDiscussion> callDiscussions = AttendeeCall?.Call?.GetChild("call2_discussion__vr").Cast<MCallDiscussion>().ToList();
                BatchObservableCollection<CallDetail> details = VMCallUtils.GetCallDetails(AttendeeCall.Call);
                HashSet<string> missedDiscussionProducts = new HashSet<string>();

                foreach (CallDetail d in details)
                {
                    if (d.Product.require_discussion__v == "yes__v" && !RequireDiscussionExist(d, callDiscussions))
                    {
                        missedDiscussionProducts.Add(d.Product.name__v);
                    }
                }
                if (missedDiscussionProducts.Count > 0)
                {
                    errors.Add(CallDiscussionUtil.GetRequireDiscussionErrorMessage(missedDiscussionProducts));
                }
            }

            return errors;
        }

        /// <summary>
        /// Builds a view model for each non-deleted discussion around a clone of it and validates
        /// it. It stops at the first invalid discussion, so only that one's errors are returned.
        /// </summary>
        private ISet<string> validateCallDiscussions()
        {
            List<SObject> discussions = AttendeeCall.Call.GetChild("call2_discussion__vr");
            HashSet<string> addedErrors = new HashSet<string>();
            foreach (SObject discussion in discussions)
            {
                if (!discussion.IsDeleted)
                {
                    VMCallDiscussion vmDiscussion = (ServiceLocator.Current.GetInstance<SeltaVo.ViewModel.Interfaces.IViewModelBuilder>().CreateInstance(null, "call2_discussion__v", discussion.object_type__v, CallReport.VMState) as VMCallDiscussion);
                    vmDiscussion.Model = discussion.Clone(null);

                    IDictionary<string, VMField> attendeeFields = VMBaseUtil.GetVMFieldsForEdit("call2_discussion__v", discussion.object_type__v, "information_vod__c");
                    vmDiscussion.SetVMFields(attendeeFields, false);

                    bool isValid = vmDiscussion.Validate(false, true); //don't run validation rule
                    if (!isValid)
                    {
                        foreach (string error in vmDiscussion.RecordErrors)
                        {
                            addedErrors.Add(error);
                        }
                        break;
                    }
                }
            }
            return addedErrors;
        }

        /// <summary>
        /// Blank strings count as missing; any other non-null value, including false or 0, counts
        /// as set.
        /// </summary>
        internal virtual bool HasRequiredValue(string name)
        {
            if (AttendeeCall == null || AttendeeCall.Call == null || name == null)
            {
                return false;
            }

            object value = AttendeeCall.Call.GetValue(name);
            if (value == null)
            {
                return false;
            }
            if (value is string && string.IsNullOrWhiteSpace(value as string))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// True for the receiver, or when the first high value promotion on the report is assigned
        /// to this entity; later promotions are not checked.
        /// </summary>
        public bool IsSampleReceipient()
        {
            if (SampleReceiver)
            {
                return true;
            }
            else
            {
                if (CallReport.CallHVPromotions.Count > 0)
                {
                    if (!string.IsNullOrEmpty(CallReport.CallHVPromotions[0].Sample.account__v) && CallReport.CallHVPromotions[0].Sample.account__v.Equals(Entity.id))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Restricted when the TSF list rejects the name or the account's own restricted list
        /// contains it.
        /// </summary>
        internal bool IsProductRestricted(string prod)
        {
            return (!IsProductAllowedOnTSF(prod) || _restrictedProducts.Contains(prod));
        }

        /// <summary>
        /// Group unique attendees count as signed once they have a signature date; others only when
        /// the attendee call has an accepted signature date.
        /// </summary>
        internal bool IsSigned()
        {
            if (CallReport.IsGroupUnique)
            {
                return !string.IsNullOrEmpty(SignatureDate);
            }

            return AsyncSignatureAccepted;
        }
        /// <summary>
        /// When TDDD validation applies, keeps this account's addresses that are in the call
        /// address's state, sorts them by id descending with ordinal comparison, and replaces the
        /// collection in one reset. Otherwise the collection is emptied.
        /// </summary>
        public void UpdateStateDistribAddresses()
        {
            List<MAddress> addresses = new List<MAddress>();
            if (SampleVM.RequireValidateTDDDSamples(true))
            {
                Field sampleSendStatus = _metadataProvider.GetObjectField("sample_send_status__v", "address__v", true);
                foreach (MAddress address in Addresses)
                {
                    if ((address.state_province__v == CallReport.CallAddress.state_province__v && address.account__v == Entity.id))
                    {
                        addresses.Add(address);
                    }
                }
            }
            var result = addresses.OrderByDescending(x => x.id, StringComparer.Ordinal).ToList();
            StateDistributorAddresses.Reset(result);
        }

        /// <summary>
        /// Returns the account plans linked to this account, and only for an account entity while
        /// the report is in edit mode; otherwise it returns an empty list.
        /// </summary>
        public List<MAccountPlan> GetAccountPlans()
        {
            List<MAccountPlan> results = new List<MAccountPlan>();
            if (_entity == null || !CallReport.IsEditMode() || !IsAccount)
            {
                return results;
            }

            if (!_entity.Children.ContainsKey("account_tactic__vr"))
            {
                _entity.Children["account_plan__vr"] = new List<SObject>(RepoAccountPlans.GetAccountPlansRelatedToCallAccount(_entity.id));
            }

            results.AddRange(_entity.GetChild("account_plan__vr").OfType<MAccountPlan>());

            return results;
        }

        /// <summary>
        /// Null means no filter: the entity is not an account, or the setting is off. Otherwise it
        /// collects the products__v values of this account's product metrics whose product type is
        /// detail_group__v.
        /// </summary>
        internal ISet<string> GetAccountMetricDetailGroupFilter()
        {
            if (_entity == null || !IsAccount || !TortenexSettings.GetBooleanWithDefault("enable_account_metric_detail_filter__v", false))
            {
                return null;
            }

            HashSet<string> products = new HashSet<string>();
            IDataService productMetrics = DataServiceFactory.GetInstance();
            productMetrics.ObjectName = "product_metrics__v";
            productMetrics.SelectFields = new HashSet<string> { "products__v" };
            productMetrics.WhereClause = "account__v = '" + EscapeSqlValue(_entity.id) + "'";
            IDataService product = DataServiceFactory.GetInstance();
            product.ObjectName = "product__v";
            product.SelectFields = new HashSet<string> { "product_type__v" };
            productMetrics.AddParent("products__vr", product);
            productMetrics.Execute(true);
            var metrics = productMetrics.GetSObjects();
            foreach (var metric in metrics)
            {
                SObject p = metric.GetParent("products__vr");
                if (p != null && (p as MProduct).product_type__v == "detail_group__v")
                {
                    products.Add((metric as MProductMetrics).products__v);
                }
            }
            return products;
        }

        /// <summary>
        /// Two attendees whose entities both have non-empty ids are equal when the ids match,
        /// whatever else differs; otherwise the base class's Equals decides.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is VMCallEntity ce && ce.Entity != null && Entity != null && !string.IsNullOrEmpty(ce.Entity.id) && !string.IsNullOrEmpty(Entity.id))
            {
                return ce.Entity.id.Equals(Entity.id);
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Consistent with Equals: the hash comes from the entity id when there is one, so
        /// attendees that are equal by id hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            if (Entity != null && !string.IsNullOrEmpty(Entity.id))
            {
                return Entity.id.GetHashCode();
            }
            return base.GetHashCode();
        }

        /// <summary>
        /// With child accounts enabled, sorts by child account furigana and then by display name.
        /// Otherwise sorts by display name, and a null name on this side sorts after the other.
        /// </summary>
        public int CompareTo(VMCallEntity other)
        {
            if (TortenexSettings.EnableChildAccount)
            {
                return CompareByChildAccountFurigana(this, other);
            }
            if (DisplayName == null)
            {
                return 1;
            }
            return DisplayName.CompareTo(other.DisplayName);
        }
        /// <summary>
        /// Uses furigana only when both entities are accounts that have furigana; otherwise it
        /// compares display names.
        /// </summary>
        internal static int CompareByFurigana(VMCallEntity x, VMCallEntity y)
        {
            if (!(x.Entity is MAccount) || (x.Entity as MAccount).furigana__v.IsNothing(true) ||
                !(y.Entity is MAccount) || (y.Entity as MAccount).furigana__v.IsNothing(true))
            {
                return string.Compare(x?.DisplayName, y.DisplayName);
            }

            return string.Compare((x.Entity as MAccount)?.furigana__v, (y.Entity as MAccount)?.furigana__v);
        }

        private static int CompareByChildAccountFurigana(VMCallEntity x, VMCallEntity y)
        {
            int order = MChildAccount.CompareByFurigana(x.ChildAccount, y.ChildAccount);
            if (order == 0)
            {
                order = x.DisplayName == null ? 1 : x.DisplayName.CompareTo(y.DisplayName);
            }
            return order;
        }

        private static int CompareByParentChildName(MChildAccount x, MChildAccount y)
        {
            if (x.parent_child_name__v == null)
            {
                return 0;
            }
            return x.parent_child_name__v.CompareTo(y.parent_child_name__v);
        }

        /// <summary>
        /// Without a call, creates one of the report's record type, fills in the entity and pull-in
        /// fields, copies the parent date and time for group unique calls, and copies the account
        /// plan. It then wraps the call and, in group unique calls, loads unique data, skipping key
        /// messages for new calls. A ship-to address missing from the list is added when no ship-to
        /// location is set. Finally it subscribes to call changes and recomputes Removable.
        /// </summary>
        public void InitAttendeeCall(MCall call = null)
        {
            if (call == null)
            {
                call = SObjectBuilder.CreateNewInstance("call2__v", CallReport.RecordTypeId) as MCall;
                InitEntityFieldsInCall(call);
                InitPullInFields(call);
                if (CallReport.IsGroupUnique)
                {
                    call.call_datetime__v = CallReport.Call.call_datetime__v;
                    call.call_date__v = CallReport.Call.call_date__v;
                }
                call.account_plan__v = CallReport.Call.account_plan__v;
            }
            AttendeeCall = new VMAttendeeCall(this, call);
            if (CallReport.IsGroupUnique)
            {
                InitUniqueData(call.IsNew_vod);
            }

            if (!string.IsNullOrEmpty(call.ship_to_address__v) && Addresses.FirstOrDefault(x => x.id == call.ship_to_address__v) == null && string.IsNullOrEmpty(call.ship_to_location__v))
            {
                MAddress callAddress = RepoAddress.GetCallAddress(call.ship_to_address__v);
                if (callAddress != null)
                {
                    _addresses.Add(callAddress);
                    _addresses.Sort(SObject.CompareByName);
                }
            }

            // Cleanup removes this handler again, from whatever attendee call is current at that
            // point.
            AttendeeCall.Call.PropertyChanged += OnCallPropertyChanged;
            Removable = IsRemovable();
        }

        public override void Cleanup()
        {
            base.Cleanup();
            if (AttendeeCall?.Call != null)
            {
                AttendeeCall.Call.PropertyChanged -= OnCallPropertyChanged;
            }
        }

        /// <summary>
        /// Empties the per-attendee lists and drops the attendee call.
        /// </summary>
        internal void ClearEntityCall()
        {
            _errors.Clear();
            _callDetails.Clear();
            _callKeyMessages.Clear();
            _callSamples.Clear();
            _callAltSamples.Clear();
            _callBRCSamples.Clear();
            _callHVPromotions.Clear();
            _callPromotions.Clear();
            _callOtherSamples.Clear();
            _allSamples.Clear();
            _callClickstreams.Clear();
            AttendeeCall = null;
        }

        internal void SetLicenseFields()
        {
            _attendeeCall?.SetLicenseFields();
        }

        /// <summary>
        /// Creates the attendee call on demand for attending entities; an entity that is not
        /// attending and has no call is skipped. For unique saves the call type is computed before
        /// saving.
        /// </summary>
        internal void SaveCall(bool bSaveUnique = false)
        {
            if (_attendeeCall == null)
            {
                if (_attending)
                {
                    InitAttendeeCall(null);
                }
                else
                {
                    return;
                }
            }

            if (bSaveUnique)
            {
                _attendeeCall.Call.call_type__v = InitCallType(bSaveUnique);
            }

            _attendeeCall.SaveCall(bSaveUnique);
        }

        /// <summary>
        /// AttendeeCall must already be set.
        /// </summary>
        internal void SyncWithParentCall()
        {
            _attendeeCall.SyncWithParentCall();
        }

        /// <summary>
        /// Merges the report's details and key messages into this attendee's lists, then derives
        /// add_detail__v and detailed_products__v from them and saves the discussions.
        /// </summary>
        internal void RecordDetails()
        {
            if (_attendeeCall == null)
            {
                if (_attending)
                {
                    InitAttendeeCall(null);
                }
                else
                {
                    return;
                }
            }

            addDetails();
            addKeyMessages();

            // Key holds the add_detail__v value and Value the detailed_products__v value, both
            // computed from the lists after the merges above.
            var addDetailValues = VMCallUtils.InitAddDetails(_callCLMKeyMessages, _callDetails, _attendeeCall.Call.IsNew_vod);
            _attendeeCall.Call.add_detail__v = addDetailValues.Key;
            _attendeeCall.Call.detailed_products__v = addDetailValues.Value;
            _attendeeCall.saveCallDiscussions(true);
        }

        /// <summary>
        /// Only a change to the signature request uuid affects removability.
        /// </summary>
        private void OnCallPropertyChanged(object s, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(MCall.signature_request_uuid__v))
            {
                return;
            }
            Removable = IsRemovable();
        }

        /// <summary>
        /// Adds the report's key messages whose id is not yet present, then saves the union of both
        /// lists. The id list is a lazy query over the collections, so a message added earlier in
        /// the loop already counts as present and a repeated id is added once.
        /// </summary>
        private void addKeyMessages()
        {
            IEnumerable<string> oldKeyMessageIDs = _callKeyMessages.Union(_callCLMKeyMessages).Select(x => x.KeyMessage.KeyMessageId);
            foreach (CallKeyMessage clm in CallReport.CallCLMKeyMessages)
            {
                if (!oldKeyMessageIDs.Contains(clm.KeyMessage.KeyMessageId))
                {
                    _callCLMKeyMessages.Add(clm);
                }
            }
            foreach (CallKeyMessage callKeyMessage in CallReport.CallKeyMessages)
            {
                if (!oldKeyMessageIDs.Contains(callKeyMessage.KeyMessage.KeyMessageId))
                {
                    _callKeyMessages.Add(callKeyMessage);
                }
            }
            List<CallKeyMessage> savedKeyMessages = _callCLMKeyMessages.Union(_callKeyMessages).ToList();
            _attendeeCall.saveKeyMessages(savedKeyMessages);
        }

        /// <summary>
        /// Appends report details whose product key is new, numbering detail_priority__v after the
        /// existing ones. Example: with 2 existing details and 2 new ones, the new ones get
        /// priorities 2 and 3.
        /// </summary>
        private void addDetails()
        {
            IEnumerable<string> oldProductKeys = _callDetails.Select(x => x.Product.ProductKey);
            int index = _callDetails.Count();
            foreach (CallDetail det in CallReport.CallDetails)
            {
                if (!oldProductKeys.Contains(det.Product.ProductKey))
                {
                    // The priority is written onto the report's own CallDetail object, and that
                    // same instance is added here.
                    det.Detail.detail_priority__v = index++;
                    _callDetails.Add(det);
                }
            }
        }

        /// <summary>
        /// With an attendee call, removal is blocked by a sample transaction, an accepted
        /// signature, or any card when samples are processed on save. Without one, the cards are
        /// read from the report's call, and the signature blocks removal only for the signee.
        /// </summary>
        internal void InitEntityRemovable()
        {
            if (AttendeeCall != null)
            {
                Removable = !IsSampleTransactionCreated && !AsyncSignatureAccepted && !(CallReport.EnableSamplesOnSave && (!string.IsNullOrEmpty(AttendeeCall.Call.sample_card__v) || !string.IsNullOrEmpty(AttendeeCall.Call.sample_send_card__v)));
            }
            else
            {
                Removable = !IsSampleTransactionCreated && (!Signee || !AsyncSignatureAccepted) && !(CallReport.EnableSamplesOnSave && (!string.IsNullOrEmpty(CallReport.Call.sample_card__v) || !string.IsNullOrEmpty(CallReport.Call.sample_send_card__v)));
            }
        }

        /// <summary>
        /// A message already in the list is not added again.
        /// </summary>
        protected void AddRecordError(string errorMsg)
        {
            if (!Errors.Contains(errorMsg))
            {
                Errors.Add(errorMsg);
            }
        }

        internal void UpdateSampleLimits()
        {
            if (Attending && AttendeeCall != null)
            {
                AttendeeCall.UpdateLimits();
            }
        }

        internal void UpdateNonRelatedObjects()
        {
            if (Attending && AttendeeCall != null)
            {
                AttendeeCall.UpdateMIFs();
            }
        }

        /// <summary>
        /// True when an attending attendee has an open, non-deleted objective whose date window
        /// excludes the given date. Example: an objective starting on 1 March, checked against 28
        /// February.
        /// </summary>
        internal bool HasInvalidCallObjectives(DateTime range)
        {
            if (Attending)
            {
                if (AttendeeCall?.Call != null && AttendeeCall.Call.Children.ContainsKey("call_objectives__vr"))
                {
                    return AttendeeCall.Call.Children["call_objectives__vr"].Cast<MCallObjective>().Any(x => !x.IsDeleted && !x.completed_flag__v && ((x.from_date__v != null && x.from_date__v > range) || (x.to_date__v != null && x.to_date__v < range)));
                }
            }
            return false;
        }

        /// <summary>
        /// Determines if there are non-deleted call objectives with an account tactic that is not present in the provided set of valid tactic ids.
        /// </summary>
        /// <param name="validTacticIds"></param>
        /// <returns></returns>
        internal bool HasAccountTacticCallObjectives(HashSet<string> validTacticIds)
        {
            // Attendees that are not attending, or calls with no child lists, return false.
            if (!Attending || AttendeeCall?.Call?.Children == null)
            {
                return false;
            }
            if (!AttendeeCall.Call.Children.TryGetValue("call_objectives__vr", out var callObjectiveSObjectList))
            {
                return false;
            }
            return callObjectiveSObjectList.Cast<MCallObjective>().Any(x => !x.IsDeleted
                                                        && !x.completed_flag__v
                                                        && !string.IsNullOrEmpty(x.account_tactic__v)
                                                        && !validTacticIds.Contains(x.account_tactic__v));
        }

        /// <summary>
        /// True when an attending attendee's call has any completed, non-deleted objective.
        /// </summary>
        internal bool HasCompletedCallObjectives()
        {
            if (Attending)
            {
                if (AttendeeCall?.Call != null && AttendeeCall.Call.Children.ContainsKey("call_objectives__vr"))
                {
                    return AttendeeCall.Call.Children["call_objectives__vr"].Cast<MCallObjective>().Any(x => !x.IsDeleted && x.completed_flag__v);
                }
            }
            return false;
        }

        /// <summary>
        /// Derives the call type from details and BRC samples. Group unique parent accounts that
        /// are not users look at all attending attendees; everyone else looks only at itself. For
        /// accounts, users and contacts: details with samples give a detail-with-sample type,
        /// details alone give a detail type, samples alone give sample only, and neither gives call
        /// only. Events get event detail or event only.
        /// </summary>
        internal string InitCallType(bool isGroupUniqueSave)
        {
            string callType = MCall.CallType_CallOnly;
            bool hasBRC = false;
            bool hasDetails = false;

            if (IsGroupUniqueParentAccount && EntityType != eCallEntityType.User)
            {
                hasBRC = CallReport.Attendees.Any(x => x.Attending && x.IsSampleBRCCall());
                hasDetails = CallReport.Attendees.Any(x => x.Attending && x.CallDetails.Count > 0);
            }
            else
            {
                hasBRC = IsSampleBRCCall();
                hasDetails = CallDetails.Count > 0;
            }

            switch (EntityType)
            {
                case eCallEntityType.Group_Account:
                case eCallEntityType.Person_Account:
                case eCallEntityType.User:
                case eCallEntityType.Contact:
                    {
                        if (hasDetails)
                        {
                            // Takes the group variant for non-person attendees, when an attending
                            // call location with an id exists, or on a unique save. Example: a
                            // person account with no call location on a normal save has groupCall
                            // false, so details with BRC give CallType_DetailWithSample.
                            bool groupCall = (!IsPersonAccount || (CallReport.CallLocation != null && CallReport.CallLocation.Attending && !string.IsNullOrEmpty(CallReport.CallLocation.Entity?.id)))
                                                || isGroupUniqueSave;
                            if (hasBRC)
                            {
                                callType = groupCall ? MCall.CallType_GroupDetailwithSample : MCall.CallType_DetailWithSample;
                            }
                            else
                            {
                                callType = groupCall ? MCall.CallType_GroupDetail : MCall.CallType_DetailOnly;
                            }
                        }
                        else if (hasBRC)
                        {
                            callType = MCall.CallType_SampleOnly;
                        }
                        break;
                    }
                case eCallEntityType.Event:
                    if (hasDetails)
                    {
                        callType = MCall.CallType_EventDetail;
                    }
                    else
                    {
                        callType = MCall.CallType_EventOnly;
                    }
                    break;
            }

            return callType;
        }

        /// <summary>
        /// Only an attending attendee with a call and no pending remote request can sign. A
        /// signature already captured remotely or signing disabled, any card, a signed sample call
        /// under sample limits, or remote capture blocks it. Beyond that, optional signing, a
        /// sample call, or details under Detailing_SignDetails allow it; anything else gives false.
        /// </summary>
        internal bool EnableSign()
        {
            if (!Attending)
            {
                return false;
            }

            if (AttendeeCall == null || AttendeeCall.Call == null)
            {
                return false;
            }

            MCall call = AttendeeCall.Call;

            if (IsAsyncRemoteSignatureRequestPending)
            {
                return false;
            }


            if (call.IsSigned())
            {
                //Hide the sign button when the signature was captured remotely, by QR code or by share link.
                if (CallReport.DisableSignButton || call.signature_captured_share_link__v ||
                    call.signature_captured_qr_code__v || call.signature_captured_remotely__v)
                {
                    return false;
                }
            }

            // Any sample card or sample send card on the call blocks signing here.
            if (!string.IsNullOrEmpty(call.sample_card__v) ||
               !string.IsNullOrEmpty(call.sample_send_card__v))
            {
                return false;
            }

            if (IsSampleCall())
            {
                // A sample call that is already signed cannot be signed again while sample limits
                // are configured.
                if (VMCallUtils.IsSampleLimitsConfigured() &&
                    call.signature_date__v != null)
                {
                    return false;
                }
            }

            if (AttendeeCall.Call.signature_captured_remotely__v)
            {
                return false;
            }
            if (CallReport.Samples_SignOptional)
            {
                return true;
            }
            if (IsSampleCall())
            {
                return true;
            }
            if (CallDetails.Count > 0 && CallReport.Detailing_SignDetails)
            {
                return true;
            }
            return false;
        }

        internal bool IsSampleCall()
        {
            return SampleVM.IsSampleCall();
        }

        internal bool IsSampleBRCCall()
        {
            return SampleVM.IsSampleBRCCall();
        }

        internal bool IsCLMCall()
        {
            return AttendeeCall != null && AttendeeCall.Call != null && AttendeeCall.Call.clm__v;
        }

        /// <summary>
        /// Returns AddressNone rather than null when no address matches.
        /// </summary>
        internal MAddress GetReceiverSampleAddr(MAddress addressToMatch, bool checkControl)
        {
            MAddress sampleAddr = null;
            if (checkControl && !CallReport.Samples_nsl && !CallReport.Samples_nslns)
            {
                // if it is a state-controlled site, only the same state address will work for sample transaction,
                // except customer has changed control setting
                sampleAddr = Addresses.FirstOrDefault(x => addressToMatch.SameText(x));
            }
            else
            {
                // not a state-controlled site at first look, if one of the configured address matches the address we use, 
                // use that address directly, otherwise use the first address with valid license.
                sampleAddr = null;
                foreach (MAddress addr in Addresses)
                {
                    if (addr.IsLicenseValidToSample())
                    {
                        if (CallReport.Samples_nsl || CallReport.Samples_nslns || addr.state_province__v == addressToMatch.state_province__v)
                        {
                            sampleAddr = addr;
                            break;
                        }
                    }
                }
            }
            if (sampleAddr == null)
            {
                sampleAddr = MAddress.AddressNone;
            }
            return sampleAddr;
        }

        /// <summary>
        /// CLM messages are inserted before the first existing entry that compares greater, which
        /// keeps the list ordered; for example, a 2 inserted into [1, 3] goes at index 1. Other
        /// messages use InsertByOrder. The unique key messages are saved afterwards, so
        /// AttendeeCall must be set. Null input returns null and changes nothing.
        /// </summary>
        internal CallKeyMessage AddCallKeyMessage(LogicalKeyMessage msg, MCallKeyMessage mCallKey)
        {
            if (msg == null || mCallKey == null)
            {
                return null;
            }

            bool clm = msg.IsCLMKeyMessage();

            var rst = new CallKeyMessage(mCallKey, msg);
            if (clm)
            {
                int index = 0;
                foreach (var km in CallCLMKeyMessages)
                {
                    if (km.CallKey.CompareTo(mCallKey) > 0)
                    {
                        break;
                    }
                    index++;
                }
                CallCLMKeyMessages.Insert(index, rst);
            }
            else
            {
                CallKeyMessages.InsertByOrder(rst);
            }
            AttendeeCall.saveUniqueKeyMessages(false);
            return rst;
        }
        /// <summary>
        /// Runs only when CLM key messages are loaded and objectives may be shown. Objectives are
        /// kept only when they are of the CLM record type, have a presentation shown in this call,
        /// and have no incomplete prerequisite.
        /// </summary>
        private void loadCLMCallObjectives()
        {
            _clmCallObjectives.Clear();
            if (CallCLMKeyMessages == null || CallCLMKeyMessages.Count == 0)
            {
                return;
            }

            if (CallObjectiveUtils.IsAllowToShowCallObjectives())
            {
                if (!string.IsNullOrEmpty(AttendeeCall?.Call?.account__v))
                {
                    List<MCallObjective> callobjectives = new List<MCallObjective>();

                    // Objectives are looked up only in edit or new mode, using the first date
                    // found among the attendee date, the attendee datetime, the report date and
                    // the report datetime. View mode leaves the list empty and returns.
                    if (CallReport is not null && CallReport.VMState is eObjectState.Edit or eObjectState.New)
                    {
                        DateTime? callDateTime = null;

                        if (AttendeeCall.Call.call_date__v is DateTime attendeeCallDate)
                        {
                            callDateTime = attendeeCallDate;
                        }
                        else if (AttendeeCall.Call.call_datetime__v is DateTime attendeeCallDateTime)
                        {
                            callDateTime = attendeeCallDateTime;
                        }
                        else if (CallReport.Call.call_date__v is DateTime callReportCallDate)
                        {
                            callDateTime = callReportCallDate;
                        }
                        else if (CallReport.Call.call_datetime__v is DateTime callReportCallDateTime)
                        {
                            callDateTime = callReportCallDateTime;
                        }

                        callobjectives = CallObjectiveUtils.CallObjectivesWithinDateRange(AttendeeCall.Call, callDateTime, CallReport.VMState, string.Empty);
                    }

                    if (callobjectives == null || callobjectives.Count == 0)
                    {
                        return;
                    }

                    foreach (MCallObjective x in callobjectives)
                    {
                        //Call objectives with incomplete prerequisites are hidden
                        if (!string.IsNullOrEmpty(x.clm_presentation__v)
                        && CallObjectiveUtils.IsCallObjectiveRecordTypeCLM(x)
                        && !CallObjectiveUtils.CallObjectiveHasIncompletePrerequisite(x)
                        && CallCLMKeyMessages.Any(t => t.CallKey.presentation_id__v == x.clm_presentation__v))
                        {
                            _clmCallObjectives.Add(x);
                        }
                    }
                }
            }
        }

        public bool IsCallReportInEditMode
        {
            get
            {
                if (CallReport != null)
                {
                    if (CallReport.VMState == eObjectState.New || CallReport.VMState == eObjectState.Edit)
                    {
                        return true;
                    }
                }
                return false;
            }
        }


        /// <summary>
        /// Preference order: the TSF's address, then a primary address, then the most recently
        /// modified. A null or empty list falls back to all addresses, and the result is null when
        /// none exist.
        /// </summary>
        public MAddress getDefaultAddress(IList<MAddress> addresses = null)
        {
            var addr_source = addresses is null || addresses.Count == 0 ? Addresses : addresses;

            var result = AccountTSF is not null ? addr_source.FirstOrDefault(x => x.id == AccountTSF.address__v) : null;
            result ??= addr_source.FirstOrDefault(x => x.primary_cda__v);
            result ??= addr_source.OrderByDescending(x => x.modified_date__v).FirstOrDefault();

            return result;
        }

        public MCall AttendeeCallObject => AttendeeCall?.Call;

        /// <summary>
        /// True when the attendee call has any non-deleted medical discussion; false without an
        /// attendee call.
        /// </summary>
        public bool HasMedicalDiscussions
        {
            get
            {
                return AttendeeCallObject?.GetChild("medical_discussion__vr").Any(i => !i.IsDeleted) == true;
            }
        }
    }
}
