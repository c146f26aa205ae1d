/*
 * Partial view model of a call report: the state, gating flags and collections that a call report
 * screen binds to. It covers state distributor address rules, CDS indicator visibility, sample and
 * key message collections, attendees and signees, group-unique activity rules, conflicting calls,
 * and commands for related orders, media, signing and online meetings. Several getters compute a
 * metadata lookup once and keep it in a nullable field, and some objects and commands are created
 * on first read. Setting StateDistribAddress recalculates StateDistributorStatus. The CDS
 * indicator, signee list and sample opt-in status change only when their Update methods are called
 * explicitly.
 */
using Microsoft.UI.Xaml.Automation.Text;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Web;
using MelneDor.Common;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Services;
using Tortenex.CrmDesktop.Services.Facade;
using Tortenex.CrmDesktop.Services.Facade.Entities;
using Tortenex.CrmDesktop.Services.Sql;
using Tortenex.CrmDesktop.ValroNor;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Wrappers;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.DataProvider;
using SeltaVo.Metadata;
using SeltaVo.Navigation;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Call.TDDD;
using ReactiveUI;
using CommunityToolkit.WinUI.Controls;
using SeltaVo.Controls.Messages;
using Microsoft.UI.Dispatching;
using CommunityToolkit.Mvvm.Input;
using System.Windows.Input;
using SeltaVo.Utils.Engage;
using PInvoke;
using System.Xml.Linq;
using Tortenex.CrmDesktop.Common.Common.Logging;
using DynamicData.PLinq;
using Tortenex.CrmDesktop.SynoTor;
using DataModelsShared.Schedule;
using Microsoft.UI.Xaml.Media;
using CommonServiceLocator;

namespace SeltaVo.ViewModel
{
    public partial class VMCallReport : VMBase, Email.IEmailReceiptVM, ICallReportForRemoteMeeting, IModal, IHpcrVM
    {
        #region Call State
        /// <summary>
        /// Address used in place of CallAddress by UpdateCdsIndicatorVisibility when
        /// IsChildCallMode is true; the setter only notifies, so callers must run
        /// UpdateCdsIndicatorVisibility themselves to refresh the indicator.
        /// </summary>
        public Model.MAddress ChildCallModeAddress
        {
            get { return _childCallModeAddress; }
            set
            {
                SetProperty(ref _childCallModeAddress, value);
            }
        }

        /// <summary>
        /// These getters expose the collection instances themselves, so bindings see items added or
        /// removed by the view model without the property ever being replaced.
        /// </summary>
        public ObservableCollection<Model.MAddress> Addresses { get { return _addresses; } }
        public ObservableCollection<Model.MAddress> ShipToAddresses { get { return _shipToAddresses; } }
        public ObservableCollection<Model.MAccount> ShipToLocations { get { return _shipToLocations; } }

        /// <summary>
        /// Unlike the SetProperty-based properties, this setter raises PropertyChanged on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        public bool IsSampleOptInConsentActive
        {
            get { return _IsSampleOptInConsentActive; }
            set
            {
                _IsSampleOptInConsentActive = value;
                RaisePropertyChanged(nameof(IsSampleOptInConsentActive));
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every set, including when the same status string is assigned
        /// again.
        /// </summary>
        public string SampleOptInStatus
        {
            get
            {
                return _SampleOptInStatus;
            }

            set
            {
                _SampleOptInStatus = value;
                RaisePropertyChanged(nameof(SampleOptInStatus));
            }
        }

        #region State Distributor Address

        /// Determines if the State Distributor Address control should be active in the location
        /// control area.
        public bool IsStateDistribAddrAllowed
        {
            // Returns true only when all three checks pass, in this order: not in child call mode
            // and a person call; the samples logic requiring TDDD validation; and the
            // state_distributor_address__v control on the call2__v layout for the call's object
            // type.
            get
            {
                // Because of the short-circuit ||, IsPersonCall is evaluated only when the view
                // model is not in child call mode.
                if (IsChildCallMode ||
                    !IsPersonCall())
                {
                    return false;
                }

                // Reading CallDataSamples creates the VMCallReportSamples helper on first use, so
                // this getter can create it.
                if (!CallDataSamples.RequireValidateTDDDSamples(true))
                {
                    return false;
                }

                // When the State Distributor Address field is not on the call2 layout, let the call through
                if (!MetadataProvider.IsControlOnLayout("call2__v", _call.object_type__v, "state_distributor_address__v"))
                {
                    return false;
                }

                return true;
            }
        }
        
        public bool IsStateDistribAddrEnabled
        {
            // Builds on IsStateDistribAddrAllowed and then requires a usable selected location.
            // For example, with the field allowed and a selected location that has an id but an
            // empty StateDistributorAddresses list, the result is false; with one address it is
            // true.
            get
            {
                if (!IsStateDistribAddrAllowed)
                {
                    return false;
                }
               
                // A missing location and a location whose entity id is null or empty are treated
                // the same: the address control stays disabled.
                if (_selectedLocation == null || 
                    string.IsNullOrEmpty(_selectedLocation?.Entity?.id))
                {
                    return false;
                }
                
                // Check if the number of State Distributor Addresses is 0
                if (_selectedLocation.StateDistributorAddresses.Count == 0)
                {
                    return false;
                }
                return true;
            }
        }
        
        /// <summary>
        /// Tri-state result: null for non-account calls; otherwise whatever the status utility
        /// returns. It can only be changed through UpdateStateDistributorStatus.
        /// </summary>
        public bool? StateDistributorStatus
        {
            get { return _stateDistributorStatus; }
            private set
            {
                SetProperty(ref _stateDistributorStatus, value);
            }
        }

        /// <summary>
        /// Recalculates StateDistributorStatus from the record type, person-call flag, call address
        /// and chosen state distributor address. The StateDistribAddress setter calls it whenever
        /// that address changes, and other code can call it after the call address or record type
        /// changes.
        /// </summary>
        public void UpdateStateDistributorStatus()
        {
            // The utility is resolved from the service locator on the first call only and kept in
            // the field through ??=; later calls reuse it.
            ICallReportStateDistributorStatusUtils stateDistributorStatusUtils = _stateDistributorStatusUtils ??= ServiceLocator.Current.GetInstance<ICallReportStateDistributorStatusUtils>();
            
            // Non-account calls get a null status and never reach the utility.
            if (!IsAccountCall())
            {
                StateDistributorStatus = null;
                return;
            }

            // Determine the State Distributor Status if we can
            StateDistributorStatus = stateDistributorStatusUtils.GetStateDistributorStatus(RecordTypeId, IsPersonCall(), CallAddress, StateDistribAddress);
        }

        #endregion

        #region CDS Indicator
        /// <summary>
        /// The layout lookup runs once Model is non-null and is stored in the nullable field; after
        /// that the getter returns the stored value. While Model is null it returns false without
        /// storing anything, so a later read with a Model still performs the lookup.
        /// </summary>
        public bool CdsIndicatorOnLayout
        {
            get
            {
                if(this.Model != null)
                {
                    _cdsIndicatorOnLayout = _cdsIndicatorOnLayout ?? MetadataProvider.IsControlOnLayout("call2__v", Model.object_type__v, "address_cds_status__v");
                    return _cdsIndicatorOnLayout.Value;
                }
                return false;
            }
        }

        public bool ShowCdsIndicator
        {
            get { return _showCdsIndicator; }
            private set
            {
                SetProperty(ref _showCdsIndicator, value);
            }
        }

        /// <summary>
        /// Hides the indicator unless the address_cds_status__v control is on the layout and the
        /// call is a person call. Otherwise it takes the state from ChildCallModeAddress in child
        /// call mode, or from CallAddress, and shows the indicator when either CDS setting is on
        /// for that state.
        /// </summary>
        public void UpdateCdsIndicatorVisibility()
        {
            if (!CdsIndicatorOnLayout ||
                !IsPersonCall())
            {
                ShowCdsIndicator = false;
                return;
            }

            string state;
            if (IsChildCallMode)
            {
                state = ChildCallModeAddress?.state_province__v;
            }
            else
            {
                state = CallAddress?.state_province__v;
            }

            // IsNothing is an extension method, so a null state from a missing address reaches it
            // without a null reference; a state it reports as nothing hides the indicator.
            if (state.IsNothing(true))
            {
                ShowCdsIndicator = false;
                return;
            }

            // Either setting is enough: a state with the non-controlled setting off but the
            // controlled-substance setting on still shows the indicator.
            ShowCdsIndicator = VMCallUtils.GetCdsNonControlledSetting(state) ||
                               VMCallUtils.GetStateControlledSubstanceCDSSetting(state);
        }

        #endregion

        #region Product Samples

        // List of all products in call
        internal ObservableCollection<CallProduct> DetailProducts { get { return _detailProducts; } }

        /// <summary>
        /// Per-type product lists exposed as IList over the backing lists; the matching CallSample
        /// collections below hold the lines actually added to the call.
        /// </summary>
        public IList<CallProduct> SampleProducts { get { return _sampleProducts; } }

        public IList<CallProduct> AltSampleProducts { get { return _altSampleProducts; } }

        public IList<CallProduct> BRCProducts { get { return _BRCProducts; } }

        public IList<CallProduct> HVPromoProducts { get { return _hvPromoProducts; } }

        public IList<CallProduct> PromoProducts { get { return _promoProducts; } }

        public IList<CallProduct> OtherProducts { get { return _otherProducts; } }

        /// <summary>
        /// Created on first read with this report as its owner and reused afterwards;
        /// UpdateSampleOptInStatus reads it to refresh the opt-in display.
        /// </summary>
        public VMCallSampling VMCallSampling
        {
            get
            {
                if (_callSampling == null)
                {
                    _callSampling = new VMCallSampling(this);
                }
                return _callSampling;
            }
        }

        /// <summary>
        /// One collection per product type; OnSampleDeleted chooses among them by the product's
        /// product_type__v.
        /// </summary>
        public ObservableCollection<CallSample> CallSamples { get { return _callSamples; } }
        public ObservableCollection<CallSample> CallAltSamples { get { return _callAltSamples; } }
        public ObservableCollection<CallSample> CallBRCSamples { get { return _callBRCSamples; } }
        public ObservableCollection<CallSample> CallPromotions { get { return _callPromotions; } }
        public ObservableCollection<CallSample> CallHVPromotions { get { return _callHVPromotions; } }
        public ObservableCollection<CallSample> CallOtherSamples { get { return _callOtherSamples; } }
        public string AddDetails
        {
            get;
            set;
        }

        public string DetailedProductsVod { get; set; }

        #endregion

        #region Key Messages

        /// <summary>
        /// KeyMessages holds the key message view models; GroupedKeyMessages is the
        /// per-detail-product grouping that CallKeyMessagesGroups is built from.
        /// </summary>
        public ObservableCollection<VMKeyMessage> KeyMessages { get { return _keyMessages; } }
        internal List<VMKeyMessages> GroupedKeyMessages { get { return _groupedKeyMessages; } }
        public ObservableCollection<CallKeyMessage> CallKeyMessages { get { return _callKeyMessages; } }
        
        /// <summary>
        /// Built on first read and cached. When GroupedKeyMessages is null or empty, the cached
        /// result is an empty collection. Later changes to GroupedKeyMessages do not rebuild it
        /// while the field is set.
        /// </summary>
        public ObservableCollection<VMGroupedCallKeyMessages> CallKeyMessagesGroups
        {
            get
            {
                if (_callkeyMessagesGroups == null)
                {
                    _callkeyMessagesGroups = new ObservableCollection<VMGroupedCallKeyMessages>();
                    if (GroupedKeyMessages != null && GroupedKeyMessages.Count > 0)
                    {
                        // Category grouping needs both the HasKeyMessageCategories rule and a
                        // category__v field on key_message__v; it is evaluated once for all detail
                        // products.
                        bool grouped = this.HasKeyMessageCategories && MetadataProvider.GetObjectField("category__v", "key_message__v", true) != null;
                        foreach (VMKeyMessages groupedKeyMessage in GroupedKeyMessages)
                        {
                            if (grouped)
                            {
                                // Produces one group per distinct category, in sorted order. For
                                // example, key messages with categories B, A, B become the set {B,
                                // A}, ordered A, B, giving two groups for that detail product.
                                foreach (string category in groupedKeyMessage.KeyMessages.Select(i => i.KeyMessage.Category).ToHashSet().OrderBy(i => i).ToList())
                                {
                                    VMGroupedCallKeyMessages groupCallKM = new VMGroupedCallKeyMessages(groupedKeyMessage.DetailProduct, this, category);
                                    _callkeyMessagesGroups.Add(groupCallKM);
                                }
                            }
                            else
                            {
                                // Without category grouping, each detail product gets exactly one
                                // group.
                                VMGroupedCallKeyMessages groupCallKM = new VMGroupedCallKeyMessages(groupedKeyMessage.DetailProduct, this);
                                _callkeyMessagesGroups.Add(groupCallKM);
                            }
                        }
                    }
                }
                return _callkeyMessagesGroups;
            }
        }

        // Vehicle and reaction settings

        public bool CanEditCallKeyMessageVehicle
        {
            get
            {
                // The lookup result is cached in the nullable field. If the vehicle__v field is
                // absent, ?.Editable yields null and ?? falls back to false, which is then cached
                // too.
                _canEditCallKeyMessageVehicle = _canEditCallKeyMessageVehicle ?? MetadataProvider.GetObjectField("vehicle__v", "call2_key_message__v", true)?.Editable ?? false;
                return _canEditCallKeyMessageVehicle.Value;
            }
        }

        public bool CanEditCallKeyMessageCustomVehicle
        {
            get
            {
                // Same caching pattern for custom_vehicle__v; an absent field means not editable.
                _canEditCallKeyMessageCustomVehicle = _canEditCallKeyMessageCustomVehicle ?? MetadataProvider.GetObjectField("custom_vehicle__v", "call2_key_message__v", true)?.Editable ?? false;
                return _canEditCallKeyMessageCustomVehicle.Value;
            }
        }

        public bool CanEditCallKeyMessageReaction
        {
            get
            {
                // Same caching pattern for reaction__v on call2_key_message__v.
                _canEditCallKeyMessageReaction = _canEditCallKeyMessageReaction ?? MetadataProvider.GetObjectField("reaction__v", "call2_key_message__v", true)?.Editable ?? false;
                return _canEditCallKeyMessageReaction.Value;
            }
        }

        public bool CanEditCallKeyMessageCustomReaction
        {
            get
            {
                // Same caching pattern for custom_reaction__v; the first computed value is kept
                // for later reads.
                _canEditCallKeyMessageCustomReaction = _canEditCallKeyMessageCustomReaction ?? MetadataProvider.GetObjectField("custom_reaction__v", "call2_key_message__v", true)?.Editable ?? false;
                return _canEditCallKeyMessageCustomReaction.Value;
            }
        }
        #endregion

        public VMCallTDDDWizard BusinessLocationWizard
        {
            get { return _businessLocationWizard; }
        }

        /// <summary>
        /// The command is created once on first read through ??=, so bindings always receive the
        /// same instance.
        /// </summary>
        public RelayCommand<CallSample> SampleDeleted
        {
            get
            {
                _sampleDeleted ??= new RelayCommand<CallSample>(OnSampleDeleted);

                return _sampleDeleted;
            }
        }

        /// <summary>
        /// Sets the deletion flag and the parent id on the sample record before removing the line
        /// from its type's collection, so the record still carries that state after it leaves the
        /// visible list.
        /// </summary>
        private void OnSampleDeleted(CallSample sample)
        {
            sample.Sample.IsDeleted = true;
            // Links the deleted sample record to the current call model's id.
            sample.Sample.Parent_Id = Model.id;

            // Chooses the collection by product type. For example, a product of type brc__v is
            // removed from CallBRCSamples, and any type not listed here goes to CallOtherSamples.
            // If the sample is not in the chosen collection, ObservableCollection.Remove just
            // returns false.
            switch (sample.Product.Product.product_type__v)
            {
                case "sample__v":
                    CallSamples.Remove(sample);
                    break;
                case "brc__v":
                    CallBRCSamples.Remove(sample);
                    break;
                case "alternative_sample__v":
                    CallAltSamples.Remove(sample);
                    break;
                case "promotional__v":
                    CallPromotions.Remove(sample);
                    break;
                case "high_value_promotional__v":
                    CallHVPromotions.Remove(sample);
                    break;
                default:
                    CallOtherSamples.Remove(sample);
                    break;
            }
        }

        /// <summary>
        /// When the value changes, the property notifies and each attending attendee raises
        /// SamplePillVisible so its sample pill can re-evaluate. Attendees who are not attending
        /// get no notification, and assigning the same value does nothing.
        /// </summary>
        public bool EnableSampleSelect
        {
            get
            {
                return _enableSampleSelect;
            }

            set
            {
                if(_enableSampleSelect != value)
                {
                    _enableSampleSelect = value;
                    RaisePropertyChanged(nameof(EnableSampleSelect));
                    foreach(VMCallEntity attendee in this.Attendees)
                    {
                        if(attendee.Attending)
                        {
                            attendee.RaisePropertyChanged("SamplePillVisible");
                        }
                    }
                }
            }
        }

        public bool DefaultDateConfirmed
        {
            get;
            set;
        }

        public List<VMCallDiscussion> CallDisucssions
        {
            get { return _callDiscussions; }
        }

        public List<VMMedicalDiscussion> MedicalDiscussions
        {
            get { return _medicalDiscussions; }
        }

        /// <summary>
        /// Read-only here; UpdateSampleOptInStatus dereferences it, so it must be set before that
        /// method runs.
        /// </summary>
        public VMCallEntity SampleReceiver
        {
            get { return _sampleReceiver; }
        }

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, changed or not.
        /// </summary>
        public MAddress ReceiverSampleAddr
        {
            get
            {
                return _receiverSampleAddr;
            }
            set
            {
                _receiverSampleAddr = value;
                RaisePropertyChanged(nameof(ReceiverSampleAddr));
            }
        }

        public MCall SampleReceiverCall { get; private set; }

        /// <summary>
        /// Created on first read with this report as owner; IsStateDistribAddrAllowed also goes
        /// through this getter.
        /// </summary>
        public VMCallReportSamples CallDataSamples
        {
            get
            {
                if (_callDataSamples == null)
                {
                    _callDataSamples = new VMCallReportSamples(this);
                }

                return _callDataSamples;
            }
        }

        internal List<LogicalKeyMessage> CLMKeyMessages { get { return _CLMkeyMessages; } }
        public ObservableCollection<CallKeyMessage> CallCLMKeyMessages { get { return _callCLMKeyMessages; } }
        public List<MCallClickstream> CallClickStreams { get { return _callClickStreams; } }

        #region Attendees
        public bool DeferAttendeeInit { get; set; }

        public bool ShowAttendeeSpecificFields { get; set; }

        public bool ShowPersonAttendees { get; set; }

        internal ISet<string> AttendeeSpecificFieldNames { get { return _attendeeSpecificFieldNames; } }

        public ObservableCollection<VMCallEntity> Attendees { get { return _attendees; } }
        /// <summary>
        /// Counts attending attendees on every read; nothing here raises a change notification for
        /// it.
        /// </summary>
        public int AttendeesAttendingCount { get { return Attendees.Where(x => x.Attending).Count(); } }
        public ObservableCollection<VMCallAccountEntityInHub> SuggestedAccountAttendees { get { return _suggestedAccountAttendees; } }
        public ObservableCollection<VMCallEntity> Locations { get { return _locations; } }
        public IDictionary<MAccount, MChildAccount> ChildAccountsForSwap { get { return _childAccountsForSwap; } }
        public ObservableCollection<VMCallEntity> AvailableReceivers { get { return _availableReceivers; } }
        public ObservableCollection<VMCallEntity> ExpenseEntities { get; set; }
        /// <summary>
        /// Uses the same _selectedLocation field that IsStateDistribAddrEnabled reads; only this
        /// class can assign it.
        /// </summary>
        public VMCallEntity CallLocation
        {
            get
            {
                return _selectedLocation;
            }
            private set
            {
                SetProperty(ref _selectedLocation, value);
            }
        }

        /// <summary>
        /// The if on SetProperty's result means the status is recalculated only when the address
        /// actually changes; assigning the same address again skips UpdateStateDistributorStatus.
        /// </summary>
        public MAddress StateDistribAddress
        {
            get
            {
                return _stateDistribAddress;
            }
            set
            {
                if (SetProperty(ref _stateDistribAddress, value))
                {
                    UpdateStateDistributorStatus();
                }
            }
        }

        /// <summary>
        /// The location is locked when any of these holds: the call is signed with a legacy
        /// signature and has samples; the call is stamped for salutation and samples are enabled on
        /// save or sign-save; the account is a business professional; or child accounts are
        /// enabled, the call did not come from CLM, and it is saved or has a default location.
        /// </summary>
        public bool LocationLocked
        {
            get
            {
                if (Call.IsSigned())
                {
                    if (SignatureType == eCallSignatureType.Legacy && CallSamples.Count > 0)
                        return true;
                }
                if (Call.ToStampSalutation())
                {
                    if (EnableSamplesOnSave || EnableSamplesOnSignSave)
                        return true;
                }
                // True when either the location from DefaultLocationFromCA or the call's own
                // location_id__v is non-empty.
                var DefaultLocationID = !string.IsNullOrEmpty(DefaultLocationFromCA) || !string.IsNullOrEmpty(Call.location_id__v);
                // The single | evaluates both sides, but both are plain bools, so the result is
                // the same as a logical OR. Example: child accounts on, not from CLM, status
                // planned, location_id__v set: locked.
                if ((Account != null && Account.IsBussinesProfessional) || (TortenexSettings.EnableChildAccount && !IsCallCreatedFromCLM && (Call.call2_status__v == "saved__v" | DefaultLocationID)))
                {
                    return true;
                }
                return false;
            }
        }
        #endregion

        /// <summary>
        /// The order matters: the receiver's status is initialized first, then shared with the
        /// parent in child call mode, then initSampleOptInStatus runs, and finally the sampling
        /// view model refreshes its display for the receiver.
        /// </summary>
        internal void UpdateSampleOptInStatus()
        {
            SampleReceiver.InitSampleOptInStatus();
            // This `if` statement ensures that the sample opt-in status is set for all attendees (including the parent attendee)
            if (IsChildCallMode)
            {
                // Finds the parent attendee whose entity id matches the receiver's. If none
                // matches, the parent is left unchanged; if one does, both point to the same
                // status view model object.
                VMCallEntity parentAttendee = ParentVM.Attendees.FirstOrDefault(x => x.Entity.id == SampleReceiver.Entity.id);
                if (parentAttendee != null)
                {
                    parentAttendee.SampleOptInStatusVM = SampleReceiver.SampleOptInStatusVM;
                }
            }
            initSampleOptInStatus();
            VMCallSampling.RefreshSampleOptInDisplay(SampleReceiver);
        }

        public bool HasZvodAttendees { get; set; }
        public ObservableCollection<OtherAttendee> OtherAttendees { get; set; }

        public ObservableCollection<MAccountAuthorization> SupervisingAccounts
        {
            get { return _supervisingdAccounts; }
        }

        /// <summary>
        /// Notifies only when the value actually changes.
        /// </summary>
        public bool IsSupervisingAccountRequired
        {
            get
            {
                return _isSupervisingAccountRequired;
            }

            set
            {
                if (_isSupervisingAccountRequired != value)
                {
                    _isSupervisingAccountRequired = value;
                    RaisePropertyChanged(nameof(IsSupervisingAccountRequired));
                }
            }
        }

        public bool RefreshCallObjectives { get; set; }

        public eCallSignatureType SignatureType { get; set; }
        public List<VMCallEntity> AvailableSignees { get { return _availableSignees; } }
        private DateTime? InitialCallDate { get; set; }
        /// <summary>
        /// Rebuilds the signee list from scratch. A person-account call entity is the only signee.
        /// Otherwise, attending person-account attendees are added, and for group-unique calls only
        /// those whose EnableSign returns true. For example, a group-unique call with three
        /// attending persons, one failing EnableSign, yields two signees. The list is a plain List,
        /// so no collection change is raised.
        /// </summary>
        public void UpdateAvailableSignees()
        {
            _availableSignees.Clear();
            if (_entity.IsPersonAccount)
            {
                _availableSignees.Add(_entity);
            }
            else
            {
                foreach (VMCallEntity attendee in _attendees)
                {
                    if (attendee.Attending)
                    {
                        // GPC 21.2: We need to check Signatge required here
                        // based on zvod_unique_group_activities activities flags
                        if (attendee.IsPersonAccount)
                        {
                            // Equivalent to "not group unique, or EnableSign is true";
                            // IsGroupUnique is re-evaluated for every attendee.
                            if (!IsGroupUnique ||
                                (IsGroupUnique && attendee.EnableSign()))
                            {
                                _availableSignees.Add(attendee);
                            }
                        }
                    }
                }
            }
        }

        public int SampleLotQtyWarningThreshold { get; set; }

        public int SampleLotExpWarningThreshold { get; set; }

        #region Detailing
        public MCLMPresentation ClmPresentation { get; set; }
        public string MsgRequireSig { get; set; }
        public string MsgSigned { get; set; }
        public string MsgSigPending { get; set; }
        public string MsgSigReceived { get; set; }
        #endregion

        #region RuleProperties

        public bool Samples_SignOptional { get; set; }
        public bool Samples_NoSamples { get; set; }
        public bool Samples_NoPromotions { get; set; }
        public bool Samples_NoOthers { get; set; }
        public bool Samples_NoBRC { get; set; }
        public bool Samples_NoAltSamples { get; set; }
        public bool Samples_NoHighValuePromotions { get; set; }
        public bool Samples_nsl { get; set; }
        public bool Samples_nslns { get; set; }
        public bool Samples_sbl { get; set; }
        public bool Samples_npdma { get; set; }
        public bool Attendees_AttendeeOptional { get; set; }
        public bool Attendees_PersonAllowAttendee { get; set; }
        public bool Attendees_ShowUser { get; set; }
        public bool Attendees_AttendeeTargetField { get; set; }
        public bool Attendees_NoSample { get; set; }
        public bool Detailing_SignDetails { get; set; }
        public bool Detailing_RequireDetails { get; set; }
        public bool Detailing_ShowHighlightDetail { get; set; }
        public bool CLMKeyMessages_Delete { get; set; }
        public bool HasKeyMessageCategories { get; set; }
        public bool HasZvodKeyMessages { get; set; }
        public bool HasZvodAddressSample { get; set; }
        public bool ShowKeyMsgReaction { get; set; }
        public bool ShowKeyMsgVehicle { get; set; }

        public bool HasZvodMedicalInquiry { get; set; }
        public bool HasZvodSampleSendStatus { get; set; }
        public bool HasZvodSampleOptIn { get; set; }
        public bool HasZvodBusinessAccount { get; set; }
        public bool HasGroupUniqueDetail { get; set; }
        public bool IsMassDetailMode { get; set; }
        public bool IsChildCallMode { get; set; }
        public bool IsChildCallModeForSwap { get; set; }

        /// <summary>
        /// The source of the flag depends on state. Editing uses the call's
        /// zvod_unique_group_activities__v. Signing uses HasGroupUniqueDetail. A planned call
        /// accepts either one. Every other case uses the call flag. Each branch also requires
        /// IsGroupCall. For example, while signing with HasGroupUniqueDetail true on a group call,
        /// the result is true even when the call flag is false.
        /// </summary>
        public bool IsGroupUnique
        {
            get
            {
                if (VMState == eObjectState.Editing)
                {
                    return _call.zvod_unique_group_activities__v && IsGroupCall();
                }
                else if (VMState == eObjectState.Signing)
                {
                    return HasGroupUniqueDetail && IsGroupCall();
                }
                else if (_call != null && _call.call2_status__v == "planned__v")
                {
                    return (HasGroupUniqueDetail || _call.zvod_unique_group_activities__v) && IsGroupCall();
                }

                return _call.zvod_unique_group_activities__v && IsGroupCall();
            }
        }

        /// <summary>
        /// True only for group-unique calls where at least one attending attendee already has its
        /// own attendee call.
        /// </summary>
        public bool GroupUniqueCallWithAttendee
        {
            get
            {
                if (IsGroupUnique)
                {
                    return Attendees.Any(x => x.Attending && x.AttendeeCall != null);
                }
                return false;
            }
        }
        /// <summary>
        /// True only for group-unique calls where an attending attendee has a signature UUID
        /// populated, meaning an async signature is pending or received.
        /// </summary>
        public bool AnyAttendeeAsyncSignaturePendingOrSigned
        {
            get
            {
                if (IsGroupUnique)
                {
                    return Attendees.Any(x => x.Attending && x.HasSignatureUUIDPopulated);
                }
                return false;
            }
        }
       
        // Reference to the parent view model when the current one is a child call.
        public VMCallReport ParentVM { get; set; }

        /// <summary>
        /// Unlike the two properties above, this does not check IsGroupUnique: any attending
        /// attendee whose attendee call has a signature date counts, and the loop stops at the
        /// first one.
        /// </summary>
        public bool HasSignedAttendee
        {
            get
            {
                foreach (VMCallEntity item in Attendees)
                {
                    if (item.Attending && item.AttendeeCall != null)
                    {
                        if (item.AttendeeCall.Call.signature_date__v != null)
                        {
                            return true;
                        }
                    }

                }
                return false;
            }
        }
        /// <summary>
        /// False outside child call mode, and also when ParentVM is null; otherwise it mirrors the
        /// parent's IsGroupUnique.
        /// </summary>
        public bool IsGroupUniqueChild
        {
            get
            {
                if (IsChildCallMode)
                {
                    return ParentVM?.IsGroupUnique ?? false;
                }
                return false;
            }

        }
        public bool ReturnToParentcall { get; set; }
        public List<MCallFollowupTemplate> DefaultFollowupTemplates { get; set; }

        #endregion

        public ObservableCollection<VMFollowup> FollowUps { get { return _followUps; } }

        public ObservableCollection<VMCallExpense> Expenses { get { return _expenses; } }

        public bool IsMultiExpenseInViewMode
        {
            get { return _isMultiExpenseInViewMode; }
            // Only this class can change it; the setter notifies through SetProperty.
            private set
            {
                SetProperty(ref _isMultiExpenseInViewMode, value);
            }
        }

        #region clm multichannel Properties
        /// <summary>
        /// The setter stores the value without raising PropertyChanged, so bindings are not told
        /// when it is replaced.
        /// </summary>
        public MMultiChannelActivity MultiChannelActivity
        {
            get
            {
                return _multiChannelActivity;
            }
            set
            {
                _multiChannelActivity = value;
            }
        }
        /// <summary>
        /// Computed on every read with no caching. The date is formatted as yyyy-MM-dd from
        /// call_datetime__v if set, otherwise from call_date__v. If neither is set, an empty string
        /// is passed. The call's own id goes along with the account id and date to the conflict
        /// check.
        /// </summary>
        public bool HasConflict
        {
            get
            {
                if (Call == null || Account == null) return false;
                string date = string.Empty;
                if (Call.call_datetime__v.HasValue)
                {
                    date = Call.call_datetime__v.Value.ToString("yyyy-MM-dd");
                }
                else if (Call.call_date__v.HasValue)
                {
                    date = Call.call_date__v.Value.ToString("yyyy-MM-dd");
                }
                return MCallPlanning.getConflictedCallsForAccount(Account.id, date, Call.id);
            }
        }
        #endregion

        public bool IsScheduling
        {
            // The switch-to-Engage command sets this to true while it runs and back to false in a
            // finally block.
            get => _isScheduling;
            set => SetProperty(ref _isScheduling, value);
        }

        #region Order List

        public ObservableCollection<VMCallRelatedOrder> RelatedOrders
        {
            get { return _relatedOrders; }
        }

        public RelayCommand<VMCallRelatedOrder> CommandOpenRelatedOrder
        {
            get
            {
                // Created once on first read and reused; its parameter is the related order passed
                // to OpenRelatedOrder.
                _commandOpenRelatedOrder ??= new RelayCommand<VMCallRelatedOrder>(OpenRelatedOrder);

                return _commandOpenRelatedOrder;
            }
        }
        #endregion

        #region Media

        public VMCommand LaunchMediaCmdVM
        {
            get
            {
                return _launchMediaCmdVM;
            }
            set
            {
                // Passes the property name explicitly, so the notification uses the same name as a
                // nameof call would.
                SetProperty(ref _launchMediaCmdVM, value, nameof(LaunchMediaCmdVM));
            }
        }

        #endregion
        #region SignCmdVM

        public VMCommand<Button, Unit> SignCmdVM
        {
            get { return _signCmdVM; }
            set
            {
                SetProperty(ref _signCmdVM, value);
            }
        }

        public bool IsSignEnabled
        {
            get => _isSignEnabled;
            set => SetProperty(ref _isSignEnabled, value);
        }
        #endregion

        #region MS Teams
        /// <summary>
        /// Each command stays executing until its task completes. Exceptions thrown by the task
        /// are written to debug output by the command.
        /// </summary>
        public ICommand CommandScheduleMSTeams => _commandScheduleMSTeams ??= CreateAsyncCommand(async () => await ScheduleMSTeamsActionAsync());
        /// <summary>
        /// Uses the same scheduling action as CommandScheduleMSTeams but with isMeetNow true; both
        /// are created once on first read.
        /// </summary>
        public ICommand CommandMeetNowMSTeams => _commandMeetNowMSTeams ??= CreateAsyncCommand(async () => await ScheduleMSTeamsActionAsync(isMeetNow: true));
        /// <summary>
        /// Acts only when the prompt returns the primary button. IsScheduling is raised, then the
        /// command waits 100 ms before switching. The finally block clears IsScheduling even if the
        /// switch throws, and the exception then reaches the command's ThrownExceptions handler.
        /// </summary>
        public ICommand CommandSwitchToEngage => _commandSwitchToEngage ??= CreateAsyncCommand(async () =>
        {
            var result = await PromptSwitchToEngageAsync();
            if (result == ContentDialogResult.Primary)
            {
                try
                {
                    IsScheduling = true;
                    await Task.Delay(100);
                    await SwitchToEngageAsync();
                }
                finally
                {
                    IsScheduling = false;
                }
            }
        });

        /// <summary>
        /// Wraps the task in a ReactiveCommand. Subscribing to ThrownExceptions means task faults
        /// are handled here, rather than going to ReactiveUI's default exception handler.
        /// </summary>
        private static ReactiveCommand<Unit, Unit> CreateAsyncCommand(Func<Task> action)
        {
            ReactiveCommand<Unit, Unit> command = ReactiveCommand.CreateFromTask(action);
            command.ThrownExceptions.Subscribe(ex => System.Diagnostics.Debug.WriteLine(ex));
            return command;
        }
        #endregion
        #endregion
    }
}
