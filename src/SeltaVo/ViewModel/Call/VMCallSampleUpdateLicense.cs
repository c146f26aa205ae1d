/*
 * Drives the popup that refreshes or edits the expiration date of either the sample licence or the
 * DEA licence on an address during a call, with IsDEAStatus fixing which kind for the whole
 * object. The address is resolved from the call report on every read, and nearly all display and
 * validation properties are computed from it, so after its fields change
 * RaiseShowUpdateButtonPropertyChanged must run for bound views to re-read them.
 * GetLicenseInfoAsync fetches licence data from the network and copies a valid response onto the
 * address, the parent call's attendee list and local storage. The submit command checks the draft
 * date and notes into RecordErrors, then builds a data change request with one expiration-date
 * line, saves request and line in one transaction and triggers auto-send.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using SQLite;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Services.Interfaces;
using SeltaVo.Database;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.Network;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.View.Metadata;

namespace SeltaVo.ViewModel.Call
{
    /// <summary>
    /// Most properties hold no state of their own and are recomputed from CallReport, IsDEAStatus
    /// and the draft fields on each read, so a view only sees a change when the matching change
    /// notification is raised.
    /// </summary>
    public class VMCallSampleUpdateLicense : TortenexObservableObject
    {
        #region Member Variables

        /// <summary>
        /// Resolved once when the object is created; it supplies the field labels, field
        /// definitions and object types used by the label properties, the notes rule, line building
        /// and InitDCR.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Assigned only by GetLicenseInfoAsync; while it is still null, CancelUpdateLicense does
        /// nothing.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;
        private bool _isEditLicensePopupOpen;
        private string? _labelSLNUpdateHelpParam;
        private bool _notesHasError;
        private bool _expirationDateHasError;
        private string _notesError;
        private string _expirationDateError;
        /// <summary>
        /// Both command fields start null and are created on first access of their properties.
        /// </summary>
        private RelayCommand? _editLicenseCancelCommand;
        private RelayCommand? _editLicenseSubmitCommand;
        private DateTime? _expirationDate;
        private string _notes;
        /// <summary>
        /// Filled only by the submit command and cleared at the start of each submit, so it always
        /// reflects the latest attempt.
        /// </summary>
        private ObservableCollection<string> _recordErrors = new ObservableCollection<string>();
        /// <summary>
        /// Cache behind AccountRecordTypeId, read by InitDCR when choosing the customer master
        /// mode.
        /// </summary>
        private string? _accountRecordTypeId;

        #endregion

        #region Properties
        /// <summary>
        /// Every address this object reads comes through this report; while it is null
        /// CurrentAddress is null, so licence number, date checks and request building all fall
        /// back to empty, false or null.
        /// </summary>
        public VMCallReport? CallReport { get; set; }
        /// <summary>
        /// Selects the DEA fields (dea__v, dea_status__v, dea_expiration_date__v,
        /// network_dea_entity_id__v) or the sample licence fields everywhere; it is set by the
        /// constructor and raises no notification if changed later.
        /// </summary>
        public bool IsDEAStatus { get; set; }
        public ObservableCollection<string> RecordErrors
        {
            get { return _recordErrors; }
            set { _recordErrors = value; }
        }
        public MAddress? CurrentAddress
        {
            get
            {
                // Resolution order in child-call mode: an already chosen receiver address wins;
                // otherwise the entity's first address in the call address's state (sample
                // licence) or the first address matching the call address text (DEA licence).
                // Outside child-call mode the call address is used as is.
                if (CallReport != null)
                {
                    MAddress? address = null;
                    if (CallReport.IsChildCallMode)
                    {
                        // A receiver address counts as unset when it is null or when its id is
                        // null or empty, not only when it is null.
                        if (CallReport.ReceiverSampleAddr == null || string.IsNullOrEmpty(CallReport.ReceiverSampleAddr.id))
                        {
                            if (CallReport.Entity != null && CallReport.Entity.Addresses != null && CallReport.CallAddress != null)
                            {
                                if (!IsDEAStatus)
                                {
                                    // With no entity address in the call address's state,
                                    // FirstOrDefault yields null, and everything that needs an
                                    // address is then skipped.
                                    address = CallReport.Entity.Addresses.Where(x => x.state_province__v == CallReport.CallAddress.state_province__v).FirstOrDefault();
                                }
                                else
                                {
                                    // Uses the address's own SameText comparison against the call
                                    // address instead of a state match.
                                    address = CallReport.Entity.Addresses.Where(x => x.SameText(CallReport.CallAddress)).FirstOrDefault();
                                }
                            }
                        }
                        else
                        {
                            address = CallReport.ReceiverSampleAddr;
                        }
                    }
                    else
                    {
                        address = CallReport.CallAddress;
                    }
                    return address;
                }
                return null;
            }
        }
        /// <summary>
        /// Each label is looked up in the message catalog by key and category on every read, and
        /// the built-in English text is used when the catalog has no entry.
        /// </summary>
        public string NO_NETWORK_CONNECTION { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ADDRESS_SLN_NO_INTERNET, MessageCatalogConstants.MSG_CAT_NETWORK_PASCAL, "Internet connection is not available."); } }
        public string NO_UPDATES_AVAILABLE { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ADDRESS_SLN_NO_UPDATES, MessageCatalogConstants.MSG_CAT_NETWORK_PASCAL, "No updates available from Tortenex OpenData."); } }
        public bool IsEditLicensePopupOpen
        {
            get { return _isEditLicensePopupOpen; }
            // The open flag is stored and announced before the draft fields are reset or seeded,
            // so bound views see the popup state change first.
            set
            {
                _isEditLicensePopupOpen = value;
                RaisePropertyChanged(nameof(IsEditLicensePopupOpen));
                // Closing clears the draft date and notes; opening seeds the date from the
                // address's current expiration so an untouched submit trips the unchanged-date
                // check.
                if (value == false)
                {
                    ExpirationDate = null;
                    Notes = string.Empty;
                    return;
                }
                // With no address, opening leaves the draft date as the last close left it, which
                // is null.
                if (CurrentAddress != null)
                {
                    if (IsDEAStatus)
                    {
                        ExpirationDate = CurrentAddress.dea_expiration_date__v;
                    }
                    else
                    {
                        ExpirationDate = CurrentAddress.license_expiration_date__v;
                    }
                }
            }
        }
        public bool ShowUpdateButton
        {
            get { return false; }
        }
        /// <summary>
        /// Signals the token handed to CommFunc.GetLicense by the most recent lookup; earlier
        /// lookups hold tokens from sources that are no longer referenced here.
        /// </summary>
        internal void CancelUpdateLicense()
        {
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
            }
        }
        /// <summary>
        /// Raises every property derived from the address's licence fields; GetLicenseInfoAsync
        /// calls it after applying a response, and other code must call it whenever the address
        /// changes under this object.
        /// </summary>
        public void RaiseShowUpdateButtonPropertyChanged()
        {
            RaisePropertyChanged(nameof(ShowUpdateButton));
            RaisePropertyChanged(nameof(LicenseNumber));
            RaisePropertyChanged(nameof(IsDCRPending));
            RaisePropertyChanged(nameof(UpdateForegroundBrush));
            RaisePropertyChanged(nameof(LabelLicenseStatus));
            RaisePropertyChanged(nameof(LabelLicenseExpirationDate));
            RaisePropertyChanged(nameof(LabelLicenseNr));
            RaisePropertyChanged(nameof(IsNotesRequiredField));
            RaisePropertyChanged(nameof(IsExpirationDatePastOrToday));
            RaisePropertyChanged(nameof(HasSameExpirationDate));
        }
        public string LabelUpdate { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_UPDATE, MessageCatalogConstants.MSG_CAT_COMMON, "Update"); } }
        /// <summary>
        /// Pending means at least one open request line on this address targets the expiration
        /// field for the licence kind shown; requests touching other fields do not count.
        /// </summary>
        public bool IsDCRPending
        {
            get
            {
                bool isDCRPending = false;
                // The service is resolved and queried on each read, and UpdateForegroundBrush
                // reads this property too, so every binding refresh repeats the pending-request
                // lookup.
                IDataChangeRequestService dataChangeRequestService = ServiceLocator.Current.GetInstance<IDataChangeRequestService>();
                if (CurrentAddress != null && dataChangeRequestService.HasDCRMetadata())
                {
                    const VObjectName ObjectName = VObjectName.Address;
                    // Collects the ids of pending requests on the address object for this address
                    // id first, then fetches the lines of all of them in one call.
                    var dcrLines = dataChangeRequestService.GetDCRLinesByDCRId(
                        dataChangeRequestService
                        .GetPendingDCRIds(ObjectName, CurrentAddress.id).ToArray()
                    );
                    if (IsDEAStatus)
                    {
                        isDCRPending = dcrLines.Where(x => x.field_api_name__v == "dea_expiration_date__v").ToList().Count > 0;
                    }
                    else
                    {
                        isDCRPending = dcrLines.Where(x => x.field_api_name__v == "license_expiration_date__v").ToList().Count > 0;
                    }
                }
                return isDCRPending;
            }
        }
        public SolidColorBrush? UpdateForegroundBrush
        {
            get
            {
                if (IsDCRPending)
                {
                    // The "as" cast yields null when the resource under the key is not a
                    // SolidColorBrush.
                    return Application.Current.Resources["ColorV"] as SolidColorBrush;
                }
                return Application.Current.Resources["ColorX"] as SolidColorBrush;
            }
        }
        public string LabelUpdateLicense { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_UPDATE_LICENSE, MessageCatalogConstants.MSG_CAT_NETWORK_PASCAL, "Update License"); } }
        public string LabelRetrieveLicense { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ADDRESS_SLN_RETREIVING, MessageCatalogConstants.MSG_CAT_NETWORK_PASCAL, "Retrieving license information from Network..."); } }
        public string LabelSkip { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SKIP, MessageCatalogConstants.MSG_CAT_COMMON, "Skip"); } }
        public string LabelCancel { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"); } }
        public string LabelValidLicense { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ADDRESS_SLN_VALID, MessageCatalogConstants.MSG_CAT_NETWORK_PASCAL, "License is valid."); } }
        public string LabelContinue { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_CONTINUE, MessageCatalogConstants.MSG_CAT_COMMON, "Continue"); } }
        public string LabelNo { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO, MessageCatalogConstants.MSG_CAT_COMMON, "No"); } }
        public string LabelYes { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_YES, MessageCatalogConstants.MSG_CAT_COMMON, "Yes"); } }
        public string LabelDCRPending { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ADDRESS_SLN_DCR_PENDING, MessageCatalogConstants.MSG_CAT_NETWORK_PASCAL, "A DCR is already pending for this license. Would you like to continue?"); } }
        /// <summary>
        /// The catalog text is formatted with LabelSLNUpdateHelpParam in place of {0}.
        /// </summary>
        public string LabelSLNUpdateHelp { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ADDRESS_SLN_UPDATE_HELP, MessageCatalogConstants.MSG_CAT_NETWORK_PASCAL, "{0} Please create a data change request.", LabelSLNUpdateHelpParam!); } }
        public string? LabelSLNUpdateHelpParam
        {
            get { return _labelSLNUpdateHelpParam; }
            // Announces LabelSLNUpdateHelp rather than this property, since the formatted message
            // is what has to refresh.
            set
            {
                _labelSLNUpdateHelpParam = value;
                RaisePropertyChanged(nameof(LabelSLNUpdateHelp));
            }
        }
        public string LabelSubmit { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SUBMIT, MessageCatalogConstants.MSG_CAT_COMMON, "Submit"); } }
        public string LabelLicenseStatus
        {
            get
            {
                // Labels come from the address__v field metadata, so they follow whatever labels
                // that metadata defines for the chosen licence kind.
                if (!IsDEAStatus) return _metadataProvider.GetObjectFieldLabel("sample_status__v", "address__v");
                else return _metadataProvider.GetObjectFieldLabel("dea_status__v", "address__v");
            }
        }
        public string LabelLicenseNr
        {
            get
            {
                if (!IsDEAStatus) return _metadataProvider.GetObjectFieldLabel("license__v", "address__v");
                else return _metadataProvider.GetObjectFieldLabel("dea__v", "address__v");
            }
        }
        public string LabelLicenseExpirationDate
        {
            get
            {
                if (!IsDEAStatus) return _metadataProvider.GetObjectFieldLabel("license_expiration_date__v", "address__v");
                else return _metadataProvider.GetObjectFieldLabel("dea_expiration_date__v", "address__v");
            }
        }
        /// <summary>
        /// Unlike the licence labels, this one is taken from the data change request object's notes
        /// field.
        /// </summary>
        public string LabelNotes { get { return _metadataProvider.GetObjectFieldLabel("notes__v", "data_change_request__v"); } }
        /// <summary>
        /// Notes are required only if the account request type exists, the notes field is creatable
        /// and the page layout marks it required; any missing piece makes them optional.
        /// </summary>
        public bool IsNotesRequiredField
        {
            get
            {
                // The notes rule is decided by the request type mapped from the account object,
                // not by the address request type that InitDCR assigns to the request.
                var accounttype = _metadataProvider.GetObjectTypeByApiName(MDataChangeRequest.ObjectToDCRRecordType["account__v"], "data_change_request__v");

                if (accounttype == null)
                {
                    return false;
                }

                Field? noteField = _metadataProvider.GetObjectField("notes__v", "data_change_request__v");
                if (noteField == null || !noteField.Creatable)
                {
                    return false;
                }

                // Builds the page configuration for that request type on each read, and the submit
                // command reads this property once per submit.
                DescribePageConfigBase? descrPageConfigBase = DescribePageBuilder.CreatePageConfig("data_change_request__v", accounttype.id, false);
                if (descrPageConfigBase != null)
                {
                    DescribeFieldConfig? notesDescField = descrPageConfigBase.GetDescrFieldControl("notes__v");
                    if (notesDescField != null && notesDescField.Required)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        public bool NotesHasError
        {
            get { return _notesHasError; }
            // None of these error setters compare with the old value, so assigning the same value
            // still raises a notification.
            set
            {
                _notesHasError = value;
                RaisePropertyChanged(nameof(NotesHasError));
            }
        }
        public bool ExpirationDateHasError
        {
            get { return _expirationDateHasError; }
            set
            {
                _expirationDateHasError = value;
                RaisePropertyChanged(nameof(ExpirationDateHasError));
            }
        }
        public string NotesError
        {
            get { return _notesError; }
            set
            {
                _notesError = value;
                RaisePropertyChanged(nameof(NotesError));
            }
        }
        public string ExpirationDateError
        {
            get { return _expirationDateError; }
            set
            {
                _expirationDateError = value;
                RaisePropertyChanged(nameof(ExpirationDateError));
            }
        }
        /// <summary>
        /// Returns an empty string only when there is no address; otherwise it returns the address
        /// field as it is, which may itself be empty or null.
        /// </summary>
        public string LicenseNumber
        {
            get
            {
                string license = string.Empty;
                if (CurrentAddress != null)
                {
                    if (IsDEAStatus)
                    {
                        license = CurrentAddress.dea__v;
                    }
                    else
                    {
                        license = CurrentAddress.license__v;
                    }
                }
                return license;
            }
        }
        /// <summary>
        /// The ??= keeps a single command instance, so every binding that reads the property
        /// receives the same object.
        /// </summary>
        public RelayCommand EditLicenseCancelCommand { get { return _editLicenseCancelCommand ??= new RelayCommand(() => OnEditLicenseCancelCommand()); } }
        /// <summary>
        /// Clears both error flags and messages, then closing the popup through
        /// IsEditLicensePopupOpen also resets the draft date and notes.
        /// </summary>
        void OnEditLicenseCancelCommand()
        {
            NotesHasError = false;
            NotesError = string.Empty;
            ExpirationDateHasError = false;
            ExpirationDateError = string.Empty;
            IsEditLicensePopupOpen = false;
        }

        public RelayCommand EditLicenseSubmitCommand { get { return _editLicenseSubmitCommand ??= new RelayCommand(() => OnEditLicenseSubmitCommand()); } }
        /// <summary>
        /// Besides its own notification it raises the two date checks that depend on it, so
        /// validation bindings update as soon as a date is picked.
        /// </summary>
        public DateTime? ExpirationDate
        {
            get { return _expirationDate; }
            set
            {
                _expirationDate = value;
                RaisePropertyChanged(nameof(ExpirationDate));
                RaisePropertyChanged(nameof(HasSameExpirationDate));
                RaisePropertyChanged(nameof(IsExpirationDatePastOrToday));
            }
        }
        /// <summary>
        /// True also when both the draft and the stored date are null, so clearing an already empty
        /// date counts as no change.
        /// </summary>
        public bool HasSameExpirationDate
        {
            // Example in DEA mode: stored 2025-03-01 00:00 and draft 2025-03-01 00:00 gives true;
            // draft null with a stored date gives false; with no address the result is always
            // false.
            get 
            {
                bool hasSameDate = false;
                if (ExpirationDate.HasValue && CurrentAddress != null)
                {
                    if (IsDEAStatus)
                    {
                        if (CurrentAddress.dea_expiration_date__v.HasValue)
                        {
                            // Full DateTime equality, so a time-of-day difference counts as a
                            // change even on the same calendar day.
                            if (ExpirationDate.Value == CurrentAddress.dea_expiration_date__v.Value)
                            {
                                hasSameDate = true;
                            }
                        }
                    }
                    else
                    {
                        if (CurrentAddress.license_expiration_date__v.HasValue)
                        {
                            if (ExpirationDate.Value == CurrentAddress.license_expiration_date__v.Value)
                            {
                                hasSameDate = true;
                            }
                        }
                    }
                }
                else if (!ExpirationDate.HasValue && CurrentAddress != null)
                {
                    if (IsDEAStatus)
                    {
                        if (!CurrentAddress.dea_expiration_date__v.HasValue)
                        {
                            hasSameDate = true;
                        }
                    }
                    else
                    {
                        if (!CurrentAddress.license_expiration_date__v.HasValue)
                        {
                            hasSameDate = true;
                        }
                    }
                }
                return hasSameDate;
            }
        }
        public bool IsExpirationDatePastOrToday
        {
            get 
            {
                bool isPast = false;
                // A null draft date never counts as past or today; HasSameExpirationDate and
                // CreateDCRLine decide what happens to it.
                if (ExpirationDate.HasValue)
                {
                    // Compares calendar days in local time: with today as 2024-05-10, a date of
                    // 2024-05-10 counts as past, 2024-05-11 does not.
                    if (ExpirationDate.Value.Date <= DateTime.Now.Date)
                    {
                        isPast = true;
                    }
                }
                return isPast;
            }
        }
        public string Notes
        {
            get { return _notes; } 
            set
            {
                _notes = value;
                RaisePropertyChanged(nameof(Notes));
            }
        }
        /// <summary>
        /// Order of work: clear old messages, check the permission, validate date and notes, build
        /// the request, save it, refresh pending state, close the popup.
        /// </summary>
        void OnEditLicenseSubmitCommand()
        {
            // Errors are rebuilt on every submit, so a message from an earlier try never survives
            // a corrected entry.
            RecordErrors.Clear();

            // When address requests may not be created, validation and saving are both skipped and
            // control goes straight to closing the popup.
            if (ServiceLocator.Current.GetInstance<IDataChangeRequestService>().CanCreateDCRRecords(VObjectTypeName.Address)
            )
            {

                // Only one date error is reported at a time: an unchanged date hides the
                // past-or-today check, because an unchanged past date would otherwise show both.
                if (HasSameExpirationDate)
                {
                    RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_ERROR_EXISTING_DATE,
                        MessageCatalogConstants.MSG_CAT_NETWORK_PASCAL,
                        "Expiration Date must be modified to submit a DCR."
                    ));
                }
                else if (IsExpirationDatePastOrToday)
                {
                    RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_ERROR_EXPIRATION_DATE,
                        MessageCatalogConstants.MSG_CAT_NETWORK_PASCAL,
                        "Expiration Date cannot be today's date or in the past."
                    ));
                }

                // The notes check runs independently of the date checks, so a submit can collect
                // up to two messages at once.
                if (IsNotesRequiredField && string.IsNullOrEmpty(Notes))
                {
                    RecordErrors.Add(MessageManager.getMessageCatalog(
                        MessageCatalogConstants.MSG_TABLET_FIELD_REQUIRED,
                        MessageCatalogConstants.MSG_CAT_TABLET
                    ));
                }

                // Any collected error keeps the popup open, since the close at the end is skipped
                // by this return.
                if (RecordErrors.Count > 0)
                {
                    return;
                }

                // A null request means no line could be built, and nothing is saved.
                MDataChangeRequest? dcr = CreateDCRObject();
                if (dcr != null)
                {
                    bool successfullySaved = DoSave(dcr);
                    if (successfullySaved)
                    {
                        // After a commit the new request counts as pending, so the pending flag
                        // and the brush derived from it are re-read by the view.
                        RaisePropertyChanged(nameof(ShowUpdateButton));
                        RaisePropertyChanged(nameof(IsDCRPending));
                        RaisePropertyChanged(nameof(UpdateForegroundBrush));
                    }
                }
            }

            // Reached after a save, a failed save, a null request or when requests may not be
            // created, so the popup closes in all of those cases.
            IsEditLicensePopupOpen = false;
        }
        /// <summary>
        /// Commits only when the save returns true and no exception was thrown; anything else rolls
        /// the whole request and its lines back together. Auto-send is triggered only after a
        /// commit.
        /// </summary>
        private bool DoSave(MDataChangeRequest dcr)
        {
            // Starts true and takes the Save result; only an exception or a false result from Save
            // turns it false.
            bool ret = true;
            // A pooled connection is locked for the whole begin, save and commit or rollback, so
            // the request and its line are written under one lock.
            SQLiteConnectionWithLock localConnection = DbFunc.NewPooledConn;
            using (localConnection.Lock(true))
            {
                try
                {
                    localConnection.BeginTransaction();
                    // Lines are saved through the children relationship named here, which must
                    // match the key used when the request was built.
                    ret = DataServiceFactory.GetDCRInstance().Save(dcr, new HashSet<string>() { "data_change_request_lines__vr" }, localConnection);
                }
                catch (System.Exception)
                {
                    ret = false;
                }
                finally
                {
                    if (ret)
                    {
                        localConnection.Commit();
                    }
                    else
                    {
                        localConnection.Rollback();
                    }
                }
            }
            if (ret)
            {
                // Auto-send runs after the lock is released, and only for a committed request.
                RealTimeSyncUtils.TriggerAutoSend();
            }
            return ret;
        }
        /// <summary>
        /// The request and its single line each get a fresh id before saving.
        /// </summary>
        private MDataChangeRequest? CreateDCRObject()
        {
            // The request is created as an edit request before it is given an id and its address
            // fields.
            MDataChangeRequest dcr = new MDataChangeRequest
            {
                type__v = "Edit_vod"
            };
            // The request id is assigned before InitDCR and before the line exists.
            dcr.SetNewId();
            InitDCR(dcr);
            List<SObject> dcrLines = new List<SObject>();
            MDataChangeRequestLine? dcrLine = CreateDCRLine();
            if (dcrLine != null)
            {
                dcrLine.SetNewId();
                dcrLines.Add(dcrLine);
                dcr.Children["data_change_request_lines__vr"] = dcrLines;
            }
            else
            {
                // The request has already been given an id and initialised at this point, but it
                // is dropped, and the submit command then saves nothing.
                return null;
            }
            return dcr;
        }
        private MDataChangeRequestLine? CreateDCRLine()
        {
            // Guards against a past or today date even if the submit checks were bypassed; a null
            // date is let through and yields a line clearing the value.
            if (CurrentAddress == null || (ExpirationDate.HasValue && ExpirationDate.Value.Date <= DateTime.Today))
            {
                return null;
            }
            // The field definition supplies the line's api name and label and drives how both
            // dates are turned into strings.
            Field? expField = null;
            if (IsDEAStatus)
            {
                expField = _metadataProvider.GetObjectField("dea_expiration_date__v", "address__v");
            }
            else
            {
                expField = _metadataProvider.GetObjectField("license_expiration_date__v", "address__v");
            }

            // The old value comes from the address as it stands now, so a licence refresh before
            // submit changes what is recorded as old.
            DateTime? currentExpirationDate = IsDEAStatus ? CurrentAddress.dea_expiration_date__v : CurrentAddress.license_expiration_date__v;
            // Old and new dates go through the same formatter and field, once in invariant culture
            // for the stored values and once in the user's culture for the localized values, so
            // the two pairs stay directly comparable.
            return new MDataChangeRequestLine()
            {
                IsNew_vod = true,
                field_api_name__v = expField!.Name,
                field_name__v = expField.Label,
                new_value__v = ValueFormatterAPI.ValueToString(ExpirationDate, expField!, CultureInfo.InvariantCulture, true),
                old_value__v = ValueFormatterAPI.ValueToString(currentExpirationDate, expField!, CultureInfo.InvariantCulture, true),
                old_localized_value__v = ValueFormatterAPI.ValueToFormatString(currentExpirationDate, expField, LocalizationUtils.Culture),
                new_localized_value__v = ValueFormatterAPI.ValueToFormatString(ExpirationDate, expField, LocalizationUtils.Culture)
            };
        }
        /// <summary>
        /// The setter lets callers replace the cached id, which InitDCR then uses for the
        /// third-party check.
        /// </summary>
        internal string? AccountRecordTypeId
        {
            get
            {
                // Looked up once and cached; stays null and is retried while the address or its
                // account is missing.
                if (_accountRecordTypeId == null && CurrentAddress != null && CurrentAddress.account__v != null)
                {
                    // If the lookup yields null, the cache stays null and the lookup runs again on
                    // the next read.
                    _accountRecordTypeId = AccountUtils.getRecordTypeId(CurrentAddress.account__v);
                }
                return _accountRecordTypeId;
            }
            set
            {
                _accountRecordTypeId = value;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Leaves CallReport null and IsDEAStatus false, so both must be set before any
        /// address-based property is useful.
        /// </summary>
        public VMCallSampleUpdateLicense() { }
        /// <summary>
        /// The report and the licence kind are fixed here for the lifetime of the object, since
        /// neither setter notifies bound views.
        /// </summary>
        public VMCallSampleUpdateLicense(VMCallReport callReport, bool isDEAStatus)
        {
            this.CallReport = callReport;
            this.IsDEAStatus = isDEAStatus;
        }
        #endregion

        #region Methods
        /// <summary>
        /// A new token source replaces the previous one each call, so cancelling affects only the
        /// latest lookup.
        /// </summary>
        public async Task<NetworkUpdateLicenseState?> GetLicenseInfoAsync()
        {
            // Returns null without any network call when there is no address; otherwise it returns
            // the response whether or not it was applied.
            NetworkUpdateLicenseState? licenseInfo = null;
            if (CurrentAddress != null)
            {
                _cancellationTokenSource = new CancellationTokenSource();
                // The network entity id is taken from the address field that matches the licence
                // kind, and the token ties the request to CancelUpdateLicense.
                licenseInfo = await CommFunc.GetLicense(IsDEAStatus ? CurrentAddress.network_dea_entity_id__v : CurrentAddress.network_license_entity_id__v, _cancellationTokenSource.Token);
                // Only a valid response updates the address, the receiver address and local
                // storage; otherwise the response is returned without being applied.
                if (licenseInfo != null && licenseInfo.IsValid)
                {
                    if (CallReport != null)
                    {

                        if (CallReport.IsChildCallMode)
                        {
                            // Pins the resolved address as the receiver so later reads of the
                            // current address keep returning this refreshed instance.
                            if (CallReport.ReceiverSampleAddr == null || string.IsNullOrEmpty(CallReport.ReceiverSampleAddr.id))
                            {
                                CallReport.ReceiverSampleAddr = CurrentAddress;
                            }
                        }

                        if (IsDEAStatus)
                        {
                            CurrentAddress.dea_status__v = licenseInfo.dea_status__v;
                            // The response carries the expiration date as a string, converted here
                            // to a local DateTime before it is stored on the address.
                            CurrentAddress.dea_expiration_date__v = LocalizationUtils.convertDBStringToLocalDate(licenseInfo.dea_expiration_date__v);
                            CurrentAddress.dea_schedule__v = licenseInfo.dea_schedule__v;
                        }
                        else
                        {
                            CurrentAddress.sample_status__v = licenseInfo.sample_status__v;
                            CurrentAddress.license_status__v = licenseInfo.license_status__v;
                            CurrentAddress.license_expiration_date__v = LocalizationUtils.convertDBStringToLocalDate(licenseInfo.license_expiration_date__v);
                            CurrentAddress.network_sample_eligibility__v = licenseInfo.network_sample_eligibility__v;
                            CurrentAddress.license_valid_to_sample__v = licenseInfo.license_valid_to_sample__v;
                        }

                        // Runs after the fields are copied so ship-to choices see the refreshed
                        // licence state.
                        CallReport.InitShipToAddresses();

                        if (CallReport.IsChildCallMode && CallReport.ParentVM != null && CallReport.ParentVM.Attendees != null && CallReport.Entity != null && CallReport.Entity.Entity != null)
                        {
                            // Finds the parent call attendee whose entity id matches this call's
                            // entity; with no match the attendee list is left as is.
                            var vmCallEntity = CallReport.ParentVM.Attendees.Where(x => x.Entity != null && x.Entity.id == CallReport.Entity.Entity.id).FirstOrDefault();
                            if (vmCallEntity != null && vmCallEntity.Addresses != null)
                            {
                                int index = -1;
                                // Swaps the attendee's list entry for the refreshed instance at
                                // the same position, keeping order and notifying bound views.
                                for (int i = 0; i < vmCallEntity.Addresses.Count; i++)
                                {
                                    if (vmCallEntity.Addresses[i].id == CurrentAddress.id)
                                    {
                                        index = i;
                                        break;
                                    }
                                }
                                if (index >= 0)
                                {
                                    vmCallEntity.Addresses.RemoveAt(index);
                                    vmCallEntity.Addresses.Insert(index, CurrentAddress);
                                }
                            }
                        }
                    }
                    // Links the response to the address before it is written to local storage.
                    licenseInfo.CurrentAddressId = CurrentAddress.id;
                    RepoAddress.UpdateLicenseInfo(licenseInfo);
                    // Runs last, after the address, the receiver address and storage are updated,
                    // so re-read values already include the response.
                    RaiseShowUpdateButtonPropertyChanged();
                }
            }
            return licenseInfo;
        }
        private void InitDCR(MDataChangeRequest dcr)
        {
            // When the address request type is missing, the request keeps only its type and id,
            // and no address, account, mode, country or notes are set.
            var addressType = _metadataProvider.GetObjectTypeByApiName("address__v", "data_change_request__v");
            if (addressType != null)
            {
                dcr.object_type__v = addressType.id;
                if (CurrentAddress != null)
                {
                    dcr.address__v = CurrentAddress.id;
                    // This condition will support offline DCR scenarios. If account id is a local ref id, skip loading account related DCR attributes
                    // assuming account will be created offline first and this location as part of create DCR
                    if (CurrentAddress.account__v != null && CurrentAddress.account__v.Length <= 18)
                    {
                        dcr.account__v = CurrentAddress.account__v;
                    }

                    // Third-party account record types always send mode 0; other accounts take the
                    // configured network mode, or 0 when no settings exist.
                    if (TortenexSettingsHelper.IsThirdPartyRecordType(AccountRecordTypeId))
                    {
                        dcr.network_customer_master_mode__v = 0;
                    }
                    else
                    {
                        // Falls back to default(int), which is 0, when the settings provider has
                        // no network settings.
                        dcr.network_customer_master_mode__v = ServiceLocator.Current.GetInstance<ITortenexAccountSettingsProvider>().NetworkSettings?.network_customer_master_mode__v ?? default(int);
                    }
                    if (MUser.LoginUser != null)
                    {
                        // The country mapping comes from the logged-in user and stays unset when
                        // no user is logged in.
                        dcr.country_mapping__v = MUser.LoginUser.country_code__v;
                    }
                    // Notes are copied while the request is built, after the submit checks have
                    // already required them where the notes rule applies.
                    dcr.notes__v = Notes;
                }
            }
        }
        #endregion
    }
}
