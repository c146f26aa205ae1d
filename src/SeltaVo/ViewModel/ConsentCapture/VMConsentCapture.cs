using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Reactive.Linq;
using Tortenex.CrmDesktop.Services;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Interfaces.Utilities;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.ViewModels;
using SeltaVo.Auth;
using SeltaVo.Base;
using SeltaVo.Database;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.View.Controls.Email;
using SeltaVo.ViewModel.Account;
using SeltaVo.ViewModel.Account.Overview;
using SeltaVo.ViewModel.Submission;
using SeltaVo.ViewModel.Email;
using SQLite;
using CommunityToolkit.Mvvm.Input;
using CommonServiceLocator;
using DynamicData;
using Prism.Events;
using MelneDor.Common.Applications.Models.Events;
using ReactiveUI;
using MelneDor.Common.Applications.Services;
using System.Text.RegularExpressions;
using System.Net.Mail;
using SeltaVo.ViewModel.SentEmail;

using Metadata.SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.ViewModel.ConsentCapture
{
    // ViewModel for Consent Capture
    public class VMConsentCapture : TortenexObservableObject, IEmailReceiptVM, IAccountBasedVM
    {
        // private fields
        SeltaVo.Service.INavigationService _navigationService;
        IEventAggregator _eventAggregator;
        RelayCommand<VMConsentSource> _editCommand = null;
        RelayCommand<bool> _finishEditCommand = null;
        /// <summary>
        /// Filled by Initialize and read by GetApprovedDocuments for the user language fallback, so
        /// that lookup needs Initialize to have run.
        /// </summary>
        SeltaVo.Metadata.GetUserInfoResult _userInfo;
        /// <summary>
        /// Cached country record id for the login user, looked up once in rebuildConsentHeaders; it
        /// stays empty, and is looked up again on the next rebuild, when no vcountry__v record
        /// matches.
        /// </summary>
        string _userCountryId;
        RelayCommand _toggleLockCommand = null;
        RelayCommand<object> _unlockCommand = null;
        RelayCommand _unlockCancelCommand = null;
        RelayCommand _closeHeaderHelpCommand = null;
        RelayCommand<object> _resendDoubleOptin = null;
        string _formattedName;
        string _AccountId;
        bool _isLocked = false;
        bool _isFromPopup = false;
        bool _isPopupContainerOpened = false;
        /// <summary>
        /// Set when the user asks to return to the account while locked, so that a later correct
        /// password in UnlockWithPassword finishes the navigation.
        /// </summary>
        bool _FinishClicked;
        /// <summary>
        /// Password dialog shown by ToggleLock and ConsentFinished; it is created in Initialize, so
        /// the lock commands need Initialize to have run.
        /// </summary>
        ScrollableDialogBox _lockUIVM = null;
        string _saveMessage;
        VMConsentSource _activeEditSource;
        /// <summary>
        /// Stage numbers for the wizard; NextStage and PrevStage move between them in steps of one,
        /// and UpdatePageTitle maps each one to a page title.
        /// </summary>
        private const int STAGE_1_GROUPING = 1;
        private const int STAGE_2_CONFIRM_CONSENT_CHANGES = 2;
        private const int STAGE_3_SIGNATURE = 3;
        private const int STAGE_4_SAVING = 4;
        /// <summary>
        /// Backing field of CurrentStage; NextStage changes this field directly and raises the
        /// notifications itself at the end, while PrevStage and BackToFirstStage go through the
        /// property setter.
        /// </summary>
        int _currentStage = 1;

        /// <summary>
        /// API names of objects, fields, object types and statuses used in metadata lookups and in
        /// the SQL text built below.
        /// </summary>
        private const string ApprovedEmailObjectName = "approved_document__v";
        private const string ApprovedEmailLanguageFieldName = "language__v";
        private const string ApprovedEmailStatusField = "approved_document_status__v";
        private const string ApprovedEmailStatusApproved = "approved__v";
        private const string ApprovedEmailStatusStaged = "staged__v";
        private const string ApprovedEmailConsentConfirmationObjectName = "consent_confirmation__v";
        private const string ApprovedEmailTestAddressSetting = "approved_email_test_address__v";
        private const string ApprovedEmailSettingsTable = "approved_email_settings__v";
        private const string APPROVED_EMAIL_ID_FIELD = "id";
        private const string EmailReceiptApprovedDocumentObjectName = "email_receipt__v";
        private const string MultichannelRoutingObjectName = "multichannel_route__v";
        private const string MultichannelRoutingDoubleOptInFieldName = "double_opt_in__v";
        private const string MultichannelRoutingRelatedTransactionIdFieldName = "related_transaction_id__v";
        private const string MultichannelRoutingDoubleOptInObjectTypeName = "double_opt_in_confirmation__v";
        private const string MultiChannelRouteCountryFieldName = "country__v";
        private const string OptInEmailObjectName = "sent_email__v";
        private const string ReceiptEmailFieldName = "receipt_email__v";
        private const string SOBJECT_OBJECT_TYPE_FIELD = "object_type__v";
        private const string OBJECT_FIELD = "object__v";
        private const string RECORD_TYPE_NAME_FIELD = "record_type_name__v";

        /// <summary>
        /// Loaded by Initialize from the account id; when no account is found, Initialize stops and
        /// no headers or consent types are built.
        /// </summary>
        MAccount _account = null;
        string _rawSignature;
        string _paperConsentId;
        string _paperConsentIdLabel;
        /// <summary>
        /// When false, the saves and resends here do not call RealTimeSyncUtils.TriggerAutoSend,
        /// and the flag is also passed on to every VMConsentType.
        /// </summary>
        bool _IsSafeToQueue;

        /// <summary>
        /// Resolved from the service locator when the instance is created, so the locator must be
        /// set up before this view model is constructed.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        // collections
        ObservableCollection<MAddress> _addresses = new ObservableCollection<MAddress>();
        /// <summary>
        /// Consent headers whose country matches the account, user country id or user country code,
        /// ordered by language label; SelectDefaultHeaderLanguage picks the oldest of them.
        /// </summary>
        ObservableCollection<MConsentHeader> _activeHeaders = new ObservableCollection<MConsentHeader>();
        /// <summary>
        /// Unexpired consents of the account, newest first; the same list object is handed to every
        /// VMConsentType, so gatherMCConsentRecords fills it in place with Clear and Add instead of
        /// replacing it.
        /// </summary>
        List<MMultiChannelConsent> _activeConsents = new List<MMultiChannelConsent>();
        /// <summary>
        /// Flat list of every channel source and every consent line across all types;
        /// HasConsentChanges, CanShowRequestReceiptBasedOnConsent and SaveMCConsent all scan it for
        /// new states.
        /// </summary>
        ObservableCollection<IMCConsentState> _consentStateItems = new ObservableCollection<IMCConsentState>();
        ObservableCollection<VMConsentSource> _consentSources = new ObservableCollection<VMConsentSource>();
        ObservableCollection<object> _optedRawConsentItems = new ObservableCollection<object>();
        ObservableCollection<object> _rawConsentItems = new ObservableCollection<object>();
        ObservableCollection<VMConsentType> _consentTypes = new ObservableCollection<VMConsentType>();

        /// <summary>
        /// Face to face starts checked and email unchecked, so the email confirmation path is off
        /// until the user picks it.
        /// </summary>
        bool _isFaceToFaceMethodChecked = true;
        bool _isEmailMethodChecked;

        SeltaVo.Utils.AccountEmailInfo _AccountEmailInfo;



        // constructor
        public VMConsentCapture(String acctID, bool IsSafeToQueue = true)
        {
            // Stores the account id and queue flag and builds the commands; data is not loaded
            // here but in Initialize.
            _AccountId = acctID;
            _IsSafeToQueue = IsSafeToQueue;
            _navigationService = ServiceLocator.Current.GetInstance<SeltaVo.Service.INavigationService>();
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            _editCommand = new RelayCommand<VMConsentSource>(EditSource);
            _finishEditCommand = new RelayCommand<bool>(FinishEditSource);
            _toggleLockCommand = new RelayCommand(ToggleLock);
            _unlockCancelCommand = new RelayCommand(UnlockCanel);
            _unlockCommand = new RelayCommand<object>(Unlock);
            _closeHeaderHelpCommand = new RelayCommand(CloseHelp);
            _updateCountsCommand = new RelayCommand(UpdateCounts);
            // The resend command is enabled only when CheckDoubleOptin allows it for the source or
            // line passed in.
            _resendDoubleOptin = new RelayCommand<object>(ResendDoubleOptIn, CheckDoubleOptin);

            // The pooled connection is held under its lock only while the formatted account name
            // is read.
            SQLiteConnectionWithLock conn = DbFunc.NewPooledConn;
            using (conn.Lock())
            {
                _formattedName = AccountNameHelpers.GetFormattedName(_AccountId, conn);
            }

            // WhenAnyValue emits the current value once and then one value per change notification
            // of SelectedEmailInfo; since that setter notifies on every assignment, EmailSelected
            // runs on the UI thread each time and keeps ReceiptEmail in step with the chosen
            // address.
            this.WhenAnyValue(x => x.SelectedEmailInfo)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe((selectedEmail) =>
                {
                    EmailSelected(selectedEmail);
                });
        }

        // initialize view model
        public void Initialize()
        {
            // Load order matters: the account comes first, addresses are attached to it, the email
            // info and lock dialog are built, then headers and existing consents are gathered
            // before the default header is picked, because picking a header builds the consent
            // types from _activeConsents.
            _userInfo = _metadataProvider.GetUserInfo();
            _account = DataServiceUtils.GetObjectFromId("account__v", _AccountId) as MAccount;

            // A missing account leaves the headers, consent types and lock dialog unset.
            if (_account == null)
                return;

            // Addresses are loaded only when the address__v object is described; otherwise the
            // Addresses collection stays empty.
            var addrDescribe = _metadataProvider.GetDescribeObjectResult("address__v");

            if (addrDescribe != null)
            {
                var ds = Repository.DataServiceFactory.GetInstance();
                ds.ObjectName = "address__v";
                // Every described address field is selected, so the address models carry all their
                // values for the consent sources that read them.
                HashSet<string> fldNames = new();
                foreach(var fld in addrDescribe.Fields)
                {
                    fldNames.Add(fld.Name);
                }
                ds.SelectFields = fldNames;
                // Addresses may still point at the account through its mobile id, so both ids are
                // matched when a mobile id exists; deleted rows are left out in both cases.
                if (string.IsNullOrEmpty(Account.mobile_id__v))
                {
                    ds.WhereClause = $"account__v = '{EscapeSqlValue(Account.id)}' AND IsDeleted = 'false'";
                }
                else
                {
                    ds.WhereClause =
                        $"(account__v = '{EscapeSqlValue(Account.id)}' OR account__v = '{EscapeSqlValue(Account.mobile_id__v)}') " +
                        $"AND IsDeleted = 'false'";
                }
                ds.Execute();

                // Addresses are sorted by their full address text including country, which gives
                // the order they appear in for source selection.
                var addrs = ds.GetSObjects().Cast<MAddress>().OrderBy(x => x.getFullAddressWithCountry()).ToList();
                Addresses.Replace(addrs);
                // The loaded addresses are stored as the account's address__vr children, so code
                // that reads the account's related addresses sees this same list.
                _account.Children["address__vr"] = new List<SObject>(Addresses);
            }

            // Built after the addresses are attached; the AccountEmailInfo setter also raises
            // ShowRequestReceipt and selects a default email.
            AccountEmailInfo = new SeltaVo.Utils.AccountEmailInfo(_account, false);
            
            // Called explicitly because the setter only reselects when the new value differs from
            // the old one.
            SetSelectedEmailInfo();

            // The lock dialog uses localized title, message and button labels with English
            // defaults, and its unlock and cancel buttons run Unlock and UnlockCanel.
            _lockUIVM = new ScrollableDialogBox(
                MessageManager.getMessageCatalogWithDefault("APPLICATION_LOCKED", MessageCatalogConstants.MSG_CAT_IPAD, "Application Locked"),
                MessageManager.getMessageCatalogWithDefault("ENTER_PASSWORD_TO_CONTINUE", MessageCatalogConstants.MSG_CAT_IPAD, "Enter your password to continue"),
                _unlockCommand,
                _unlockCancelCommand,
                MessageManager.getMessageCatalogWithDefault("UNLOCK", MessageCatalogConstants.MSG_CAT_COMMON, "Unlock"),
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"),
                true);

            // Headers, with their consent types and lines nested as children, are loaded before
            // the default header is chosen.
            rebuildConsentHeaders(_account);
            gatherMCConsentRecords(_account);

            // Setting CurrentHeader here triggers BuildConsentTypes and resets the wizard to stage
            // 1.
            SelectDefaultHeaderLanguage();
        }

        // public properties
        public String FormattedName
        {
            get { return _formattedName; }
            internal set
            {
                if (_formattedName != value)
                {
                    _formattedName = value;
                    RaisePropertyChanged("FormattedName");
                }
            }
        }

        public String AccountId
        {
            get { return _AccountId; }
            internal set
            {
                if (_AccountId != value)
                {
                    _AccountId = value;
                    RaisePropertyChanged("AccountId");
                }
            }
        }

        public Boolean IsLocked
        {
            get
            {
                return _isLocked;
            }
            set
            {
                if (_isLocked != value)
                {
                    _isLocked = value;
                    RaisePropertyChanged("IsLocked");
                }
            }
        }

        public Boolean IsFromPopup
        {
            get { return _isFromPopup; }
            set
            {
                if (_isFromPopup != value)
                {
                    _isFromPopup = value;
                    RaisePropertyChanged("IsFromPopup");
                }
            }
        }

        public Boolean IsPopupContainerOpened
        {
            get { return _isPopupContainerOpened; }
            set
            {
                if (_isPopupContainerOpened != value)
                {
                    _isPopupContainerOpened = value;
                    RaisePropertyChanged("IsPopupContainerOpened");
                }
            }
        }

        /// <summary>
        /// This and the label properties below read localized text from the message catalog,
        /// falling back to the English text given when the catalog has no entry.
        /// </summary>
        public String Title
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_CONSENT_CAPTURE_TITLE, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Consent Capture"); }
        }

        public String ConsentChanges
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_CONSENT_CHANGES, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Consent Changes"); }
        }
        public String ConsentChangesSummary
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_CONSENT_CHANGES_SUMMARY, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Consent Changes Summary"); }
        }
        public String ContinueLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_CONTINUE, MessageCatalogConstants.MSG_CAT_TABLET, "Continue"); }
        }
        public String CancelLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"); }
        }
        public String NoChangesLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_NO_CHANGES, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "No Changes"); }
        }
        public String MakeChangesLabal
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_MAKE_CHANGES, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Make Changes"); }
        }
        public String SubscribeLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_CHANNEL_SUBSCRIBE, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Subscribe"); }
        }
        public String UnsubscribeLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_CHANNEL_UNSUBSCRIBE, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Unsubscribe"); }
        }
        public String BackLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_BACK, MessageCatalogConstants.MSG_CAT_COMMON, "Back"); }
        }
        public String ConfirmConsentChangesTitle
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_CONFIRM_CONSENT_CHANGES, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Confirm Consent Changes"); }
        }
        public string ConfirmConsentChangesLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_CONFIRM_CONSENT_CHANGES_SECTION_TITLE, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Please confirm consent for each channel"); }
        }

        public String RequiredLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_REQUIRED_FIELD_INDICATION, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Indicates a required field"); }
        }
        public String ConfirmLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_CONFIRM, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Confirm"); }
        }

        public string ClearLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_CLEAR, MessageCatalogConstants.MSG_CAT_TABLET, "Clear"); }
        }

        public String SubmitLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SUBMIT, MessageCatalogConstants.MSG_CAT_COMMON, "Submit"); }
        }

        public String SignatureTitle
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_SIGN_AND_SUBMIT, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Sign and Submit");
            }
        }

        public String SignatureHeader
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_SIGNATURE_BOX_TITLE, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Please sign in the field below");
            }
        }

        public string SaveHeader
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_CONSENTCAPTURE_CONSENT_CHANGES_SAVED_HEADER,
                    MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE,
                    "Saving Complete");
            }
        }

        public string SaveMessage
        {
            get { return _saveMessage; }
            // Set at the end of SaveMCConsent to the email-sent text when a consent confirmation
            // email was sent, and to the saved text otherwise.
            set { SetProperty(ref _saveMessage, value); }
        }

        public string ConsentChangesSavedMessage
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_CONSENTCAPTURE_CONSENT_CHANGES_SAVED_MESSAGE,
                    MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE,
                    "Your consent preferences have been saved.");
            }
        }

        public string ConsentConfirmationEmailSentMessage
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_CONSENT_CONFIRMATION_EMAIL_SENT_MESSAGE,
                    MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE,
                    "The confirmation email has been sent");
            }
        }

        public string ReturnToAccount
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_CONSENTCAPTURE_RETURN_TO_ACCOUNT,
                    MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE,
                    "Return To Account");
            }
        }

        /// <summary>
        /// Signature data captured in stage 3; SaveMCConsent copies it onto each new record whose
        /// type shows the signature field, and only when it is not empty.
        /// </summary>
        public string RawSignature
        {
            get
            {
                return _rawSignature;
            }
            set
            {
                if (_rawSignature != value)
                {
                    _rawSignature = value;
                    RaisePropertyChanged("RawSignature");
                }
            }
        }

        /// <summary>
        /// Paper consent id typed in stage 3; SaveMCConsent writes it to signature_id__v when the
        /// type shows that field and the value is not blank.
        /// </summary>
        public string PaperConsentId
        {
            get
            {
                return _paperConsentId;
            }
            set
            {
                if (_paperConsentId != value)
                {
                    _paperConsentId = value;
                    RaisePropertyChanged("PaperConsentId");
                }
            }
        }

        public string PaperConsentIdLabel
        {
            get
            {
                // The label is looked up once and cached; an empty string is cached when the field
                // is not defined, so the lookup is not repeated.
                if (_paperConsentIdLabel == null)
                {
                    var @field = _metadataProvider.GetFieldDefn("multichannel_consent__v", "signature_id__v");

                    if (@field != null)
                    {
                        _paperConsentIdLabel = @field.Label;
                    }
                    else 
                    {
                        _paperConsentIdLabel = string.Empty;
                    }
                }
                return _paperConsentIdLabel;
            }
        }

        public bool ShowPaperConsentId
        {
            get 
            {
                // Choosing email as the confirmation method hides the paper consent id, since
                // consent is then confirmed by email.
                if (ShowConsentConfirmationMethod && IsEmailMethodChecked)
                {
                    return false;
                }
                // Otherwise the paper id shows when any type that needs a signature for the
                // current changes has the paper consent id field on its layout.
                return ActiveTypesWithSignature().Any(x => x.PaperConsentIdOnMCLayout); 
            }
        }

        public int PaperConsentMaxLength
        {
            get
            {
                // Looked up on every read, unlike the cached label.
                var @field = _metadataProvider.GetFieldDefn("multichannel_consent__v", "signature_id__v");
                if (@field != null)
                {
                    return @field.MaxLength;
                }
                // Zero is returned when signature_id__v is not defined on multichannel_consent__v.
                return 0;
            }
        }

        public int CurrentStage
        {
            get { return _currentStage; }
            set
            {
                // Only a real change notifies and republishes the page title.
                if (_currentStage != value)
                {
                    _currentStage = value;
                    RaisePropertyChanged("CurrentStage");
                    // Publishing the title lets the hosting page show the heading of the current
                    // stage.
                    UpdatePageTitle();
                }
            }
        }

        private void UpdatePageTitle()
        {
            // Any stage outside 1 to 4 falls back to the main consent capture title.
            var pageTitle = CurrentStage switch
            {
                STAGE_1_GROUPING => Title,
                STAGE_2_CONFIRM_CONSENT_CHANGES => ConfirmConsentChangesTitle,
                STAGE_3_SIGNATURE => SignatureTitle,
                STAGE_4_SAVING => SaveHeader,
                _ => Title
            };

            // Sent through the event aggregator, so any subscriber to
            // ConsentCaptureNavigationChangedEvent receives the new title text.
            _eventAggregator.GetEvent<ConsentCaptureNavigationChangedEvent>().Publish(pageTitle);
        }

        public ScrollableDialogBox LockUIVM
        {
            get
            {
                return _lockUIVM;
            }
        }

        public MAccount Account
        {
            get { return _account; }
        }

        public ObservableCollection<MAddress> Addresses
        {
            get
            {
                return _addresses;
            }
        }

        public ObservableCollection<MConsentHeader> ActiveHeaders
        {
            get
            {
                return _activeHeaders;
            }
        }
        public ObservableCollection<IMCConsentState> ConsentStateItems
        {
            get { return _consentStateItems; }
        }

        public ObservableCollection<VMConsentSource> ConsentSources
        {
            get { return _consentSources; }
        }

        public RelayCommand ToggleLockCommand
        {
            get { return _toggleLockCommand; }
        }

        public RelayCommand CloseHeaderHelpCommand
        {
            get { return _closeHeaderHelpCommand; }
        }

        RelayCommand _returnToFirstStageCommand = null;
        public RelayCommand ReturnToFirstStageCommand
        {
            get
            {
                // The stage commands are created on first read and then reused, so the view always
                // binds to the same command instance.
                if (_returnToFirstStageCommand == null)
                {
                    _returnToFirstStageCommand = new RelayCommand(BackToFirstStage);
                }

                return _returnToFirstStageCommand;
            }
        }

        RelayCommand _gotoNextStageCommand = null;
        public RelayCommand GotoNextStageCommand
        {
            get
            {
                if (_gotoNextStageCommand == null)
                {
                    // The command wraps the async NextStage; the command returns to its caller
                    // before a stage 4 save has finished.
                    _gotoNextStageCommand = new RelayCommand(async () => await NextStage());
                }

                return _gotoNextStageCommand;
            }
        }

        RelayCommand _prevStageCommand = null;
        public RelayCommand PrevStageCommand
        {
            get
            {
                if (_prevStageCommand == null)
                {
                    _prevStageCommand = new RelayCommand(PrevStage);
                }

                return _prevStageCommand;
            }
        }

        RelayCommand _EnsureAllFieldsEnteredCommand = null;
        public RelayCommand EnsureAllFieldsEnteredCommand
        {
            get
            {
                if (_EnsureAllFieldsEnteredCommand == null)
                {
                    _EnsureAllFieldsEnteredCommand = new RelayCommand(EnsureAllFieldsEntered);
                }
                return _EnsureAllFieldsEnteredCommand;
            }
        }

        RelayCommand _GoBackCommand = null;
        public RelayCommand GoBackCommand
        {
            get
            {
                if (_GoBackCommand == null)
                {
                    _GoBackCommand = new RelayCommand(GoBack);
                }
                return _GoBackCommand;
            }
        }

        RelayCommand _returnToAccountCommand = null;
        public RelayCommand ReturnToAccountCommand
        {
            get
            {
                if (_returnToAccountCommand == null)
                {
                    _returnToAccountCommand = new RelayCommand(ConsentFinished);
                }
                return _returnToAccountCommand;
            }
        }

        public bool AllConsentsConfirmed
        {
            get
            {
                // True only when every type with new consent has all of its required checkbox and
                // activity checkbox fields checked; types without new consent are ignored, and no
                // types at all gives true.
                foreach (var consentType in ConsentTypes)
                {
                    if (consentType.HasNewMC)
                    {
                        // The type test before the cast keeps the cast to VMConsentFieldCheckbox
                        // to checkbox kinds only, since && stops at the first false part.
                        if (consentType.Fields.Where<VMConsentFieldBase>(x => (x.FieldType == ConsentTypeFieldType.CheckBox || x.FieldType == ConsentTypeFieldType.ActivityCheckBox) && ((VMConsentFieldCheckbox)x).IsRequired).Cast<VMConsentFieldCheckbox>().Any(x => !x.IsChecked))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }

        public bool ShowRequiredHint
        {
            get
            {
                foreach (var consentType in ConsentTypes)
                {
                    if (consentType.HasNewMC)
                    {
                        // Unlike AllConsentsConfirmed, only plain checkbox fields count here; a
                        // required activity checkbox alone does not show the hint.
                        if (consentType.Fields.Any(x => x.FieldType == ConsentTypeFieldType.CheckBox && ((VMConsentFieldCheckbox)x).IsRequired))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        bool _ShowHeaderHelp = false;
        public bool ShowHeaderHelp
        {
            get
            {
                return _ShowHeaderHelp;
            }

            set
            {
                if (_ShowHeaderHelp != value)
                {
                    _ShowHeaderHelp = value;
                    RaisePropertyChanged("ShowHeaderHelp");
                }
            }
        }

        MConsentHeader _currentHeader = null;
        public MConsentHeader CurrentHeader
        {
            get { return _currentHeader; }
            set
            {
                // The language flyout closes and the old header is deselected on every assignment,
                // even when the same header is set again.
                IsLanguageFlyoutOpen = false;
                if (_currentHeader != null)
                {
                    _currentHeader.IsSelected = false;
                }
                // Only a different header rebuilds the consent types and resets the wizard to
                // stage 1; on the first Initialize with no matching headers a null value equals
                // the initial null, so nothing is built.
                if (_currentHeader != value)
                {
                    _currentHeader = value;
                    _currentHeader.IsSelected = true;
                    RaisePropertyChanged("CurrentHeader");
                    // The selected header is passed to EmailValidationWorker as well, so its
                    // checks use this header.
                    EmailValidationWorker.SelectedConsentHeader = value;
                    // BuildConsentTypes must run before BackToFirstStage and the notifications
                    // below, because those read the rebuilt ConsentTypes.
                    BuildConsentTypes();
                    BackToFirstStage();
                    ShowHeaderHelp = !String.IsNullOrEmpty(_currentHeader.consent_header_help_text__v);
                    // Receipt and confirmation method visibility depend on header settings, so
                    // they are refreshed for the new header.
                    RaisePropertyChanged("ShowRequestReceipt");
                    RaisePropertyChanged("ShowConsentConfirmationMethod");
                }
            }
        }

        private bool _isLanguageFlyoutOpen;
        public bool IsLanguageFlyoutOpen
        {
            get { return _isLanguageFlyoutOpen; }
            set
            {
                if (_isLanguageFlyoutOpen != value)
                {
                    _isLanguageFlyoutOpen = value;
                    RaisePropertyChanged("IsLanguageFlyoutOpen");
                }
            }
        }

        RelayCommand _updateCountsCommand = null;
        public RelayCommand UpdateCountsCommand
        {
            get { return _updateCountsCommand; }
        }

        public bool ShowOptIn
        {
            get
            {
                // Getter with side effects: among the sources with new opt-ins, kept in
                // ConsentSources order, each one except the last gets a separator; with three such
                // sources the first two show one and the third does not.
                var counts = ConsentSources.Where(x => x.NewOptIns.Count > 0).OrderBy(x => ConsentSources.IndexOf(x)).ToList();

                for (var i = 0; i < counts.Count; i++)
                {
                    var current = counts[i];
                    if (i == counts.Count - 1)
                    {
                        current.ShowOptInSeperator = false;
                    }
                    else
                    {
                        current.ShowOptInSeperator = true;
                    }
                }

                return counts.Count > 0;
            }
        }

        public bool ShowOptOut
        {
            get
            {
                // Same separator rule for the sources with new opt-outs.
                var counts = ConsentSources.Where(x => x.NewOptOuts.Count > 0).OrderBy(x => ConsentSources.IndexOf(x)).ToList();

                for (var i = 0; i < counts.Count; i++)
                {
                    var current = counts[i];
                    if (i == counts.Count - 1)
                    {
                        current.ShowOptOutSeperator = false;
                    }
                    else
                    {
                        current.ShowOptOutSeperator = true;
                    }
                }

                return counts.Count > 0;
            }
        }

        public bool ShowOptOutBullet
        {
            get
            {
                // True only when there are both new opt-ins and new opt-outs; with opt-outs alone
                // no bullet is shown.
                if (ShowOptIn)
                {
                    return ConsentSources.Any(x => x.NewOptOuts.Count > 0);
                }
                return false;
            }
        }

        public bool HasConsentChanges
        {
            get
            {
                return ConsentStateItems.Any(x => x.HasNewState);
            }
        }

        private IEnumerable<VMConsentType> ActiveTypesWithSignature()
        {
            // When the header requires a signature on opt-out, types with any new consent count;
            // otherwise only types with a new opt-in count, and in both cases the type must show a
            // signature on its layout.
            if (CurrentHeader.signature_required_on_opt_out__v)
            {
                return ConsentTypes.Where(x => x.HasNewMC && x.SignatureOnLayout);
            }

            return ConsentTypes.Where(x => x.HasNewOptInMC && x.SignatureOnLayout);
        }

        // The signature section is hidden when every consent type with new consent uses double opt-in instead of gathering a signature
        public bool IsSignatureHidenForDoubleOptIn
        {
            get
            {
                // Only types with a signature on their layout are considered; if none of them have
                // new consent, All over the empty set gives true and the signature section is
                // hidden.
                var consentTypes = ConsentTypes.Where(x => x.SignatureOnLayout).ToList();

                // When signature_required_on_opt_out__v is checked we need to look at all consent type with new consent 
                if (CurrentHeader.signature_required_on_opt_out__v)
                {
                    // With signature required on opt-out, a type that would use double opt-in
                    // still needs a signature when any of its sources has unsubscribe changes.
                    return consentTypes.Where(x => x.HasNewMC).All(x => x.DoubleOptInInsteadOfSignature && x.ChannelSources.All(y => !y.HasUnsubscribeChanges) );
                }

                // Otherwise each signature type with new consent just has to use double opt-in
                // instead of a signature.
                return consentTypes.Where(x => x.HasNewMC).All(x => x.DoubleOptInInsteadOfSignature);
            }
        }

        public bool ShowSignatureItems
        {
            get
            {
                // Show the signature when there is any signature field to capture or the paper consent id.
                return ActiveTypesWithSignature().Any(x => x.SignatureDatetimeOnMCLayout || x.PaperConsentIdOnMCLayout);
            }
        }

        public bool ShowSignaturePanel
        {
            get
            {
                // The panel shows only for the signature datetime field, while ShowSignatureItems
                // also counts the paper consent id.
                return ActiveTypesWithSignature().Any(x => x.SignatureDatetimeOnMCLayout);
            }
        }

        public bool IsSignatureRequired
        {
            get 
            {
                // Required flags come from the layouts of the types returned by
                // ActiveTypesWithSignature, so they change as consents are toggled;
                // EnsureAllFieldsEntered re-raises them.
                return ActiveTypesWithSignature().Any(x => x.SignatureDatetimeRequiredOnMCLayout);
            }
        }

        public bool IsPaperConsentRequired
        {
            get
            {
                return ActiveTypesWithSignature().Any(x => x.PaperConsentIdRequiredOnMCLayout);
            }
        }

        public bool IsSignatureOnlyRequired
        {
            get
            {
                // True when some type requires the signature but not the paper id; this sits
                // beside IsPaperConsentOnlyRequired so the view can tell the single-requirement
                // cases apart.
                return ActiveTypesWithSignature().Any(x => x.SignatureDatetimeRequiredOnMCLayout && !x.PaperConsentIdRequiredOnMCLayout);
            }
        }

        public bool IsPaperConsentOnlyRequired
        {
            get
            {
                return ActiveTypesWithSignature().Any(x => x.PaperConsentIdRequiredOnMCLayout && !x.SignatureDatetimeRequiredOnMCLayout);
            }
        }

        public bool IsSignatureRequiredOnOptOut
        {
            get
            {
                if(CurrentHeader.signature_required_on_opt_out__v)
                {
                    // True only when the header requires a signature on opt-out and some signature
                    // type has a source with unsubscribe changes.
                    return ActiveTypesWithSignature().Any(x => x.ChannelSources.Any(s => s.HasUnsubscribeChanges));
                }
                return false;
            }
        }

        public bool ShowSignatureRequiredLine
        {
            get
            {
                // The signature line shows when the paper id is not required and either the
                // signature is required, or an opt-out needs one and only the signature panel is
                // shown; when both are required neither line shows.
                return !IsPaperConsentRequired && 
                (
                    IsSignatureRequired ||  
                    (IsSignatureRequiredOnOptOut && ShowSignaturePanel && !ShowPaperConsentId)
                );
            }
        }

        public bool ShowPaperConsentRequiredLine
        {
            get
            {
                // The paper id line mirrors the signature line: it shows when the signature is not
                // required and either the paper id is required, or an opt-out needs one and only
                // the paper id is shown.
                return !IsSignatureRequired &&
                (
                    IsPaperConsentRequired || 
                    (IsSignatureRequiredOnOptOut && ShowPaperConsentId && !ShowSignaturePanel)
                );
            }
        }

        private void EnsureAllFieldsEntered()
        {
            // Passed to each VMConsentType as EnsureAllFieldsEnteredCommand, so checkbox changes
            // inside a type refresh these computed flags here.
            RaisePropertyChanged("AllConsentsConfirmed");
            RaisePropertyChanged("IsSignatureRequired");
            RaisePropertyChanged("IsPaperConsentRequired");
            RaisePropertyChanged("IsSignatureOnlyRequired");
            RaisePropertyChanged("IsPaperConsentOnlyRequired");
            RaisePropertyChanged("ShowSignatureRequiredLine");
            RaisePropertyChanged("ShowPaperConsentRequiredLine");
        }

        private void BackToFirstStage()
        {
            // Goes through the property, so the title is republished.
            CurrentStage = STAGE_1_GROUPING;
        }

        private async Task NextStage()
        {
            // The stage is capped at 4; pressing next on stage 4 keeps it at 4, runs the shared
            // steps below and saves again.
            if (_currentStage < STAGE_4_SAVING)
            {
                _currentStage++;
            }

            // On entering stage 3 the signature stage is skipped when it has nothing to show; for
            // example, with no signature fields, no paper id, no confirmation method and no
            // receipt option, stage 2 goes straight to 4 and the save runs in this same call.
            if (_currentStage == STAGE_3_SIGNATURE)
            {
                // Signature and paper fields do not count when the double opt-in rule hides the
                // signature section.
                bool signatureLayout = ShowSignatureItems && !IsSignatureHidenForDoubleOptIn;
                bool paperConsentLayout = ShowPaperConsentId && !IsSignatureHidenForDoubleOptIn;

                // ShowConsentConfirmationMethod and ShowRequestReceipt also keep stage 3 open,
                // since those choices are made there.
                if (!(signatureLayout || paperConsentLayout || ShowConsentConfirmationMethod || ShowRequestReceipt))
                {
                    _currentStage++;
                }

                // These computed properties are raised by hand because they depend on the consent
                // states just confirmed.
                RaisePropertyChanged("IsSignatureHidenForDoubleOptIn");
                RaisePropertyChanged("ShowSignatureItems");
                RaisePropertyChanged("ShowSignaturePanel");
                RaisePropertyChanged("ShowPaperConsentId");
                RaisePropertyChanged("ShowConsentConfirmationMethod");
                RaisePropertyChanged("IsSignatureRequired");
                RaisePropertyChanged("IsPaperConsentRequired");
                RaisePropertyChanged("ShowSignatureRequiredLine");
                RaisePropertyChanged("ShowPaperConsentRequiredLine");
            }

            // Call CheckSourcesForChanges() so that we mark which sources have changes and get their Lines correctly grouped and sorted
            foreach (var type in ConsentTypes)
            {
                // Each type marks its changed sources and regroups their lines before every stage
                // change.
                type.CheckSourcesForChanges();

                // Field items are rebuilt only when entering the confirmation stage, where the
                // required checkboxes are shown.
                if (_currentStage == STAGE_2_CONFIRM_CONSENT_CHANGES)
                {
                    type.ReBuildFieldItems();
                }
            }

            if (_currentStage == STAGE_2_CONFIRM_CONSENT_CHANGES)
            {
                // This needs to get called after the ReBuildFieldItems() to ensure HasNewMC gets triggered if double opt-in instead of signature is true
                EnsureAllFieldsEntered();
            }

            foreach (var src in ConsentSources)
            {
                // Stage 2 here is the same value as STAGE_2_CONFIRM_CONSENT_CHANGES.
                if (_currentStage == 2)
                {
                    // With reject-on-cancel set on the header, a source whose field was edited but
                    // that ends with no consent changes has the edit cancelled on reaching stage
                    // 2.
                    if (_currentHeader.reject_channel_source_edit_on_cancel__v && !src.HasChanges && src.SourceModified)
                    {
                        src.CancelEditCommand.Execute(null);
                        src.SourceModified = false;
                    }
                }
                src.UpdateGroupProperties();
            }

            // Stage 4 saves the new consents; the save is awaited before the stage change is
            // announced.
            if (_currentStage == STAGE_4_SAVING)
            {
                await SaveMCConsent();
            }

            // Needed because NextStage changed _currentStage directly and not through the setter.
            RaisePropertyChanged("CurrentStage");
            RaisePropertyChanged("ShowRequiredHint");
            UpdatePageTitle();
        }

        private void PrevStage()
        {
            // Stage 1 is the floor; pressing back there only refreshes the sources.
            if (CurrentStage > STAGE_1_GROUPING)
            {
                CurrentStage--;
            }
            
            // The grouping is refreshed in the same order as in NextStage so the lists match the
            // current changes.
            foreach (var type in ConsentTypes)
            {
                type.CheckSourcesForChanges();
            }

            foreach (var src in ConsentSources)
            {
                src.UpdateGroupProperties();
            }
        }

        private void UpdateCounts()
        {
            // Passed to every VMConsentType as the update counts command, so any toggle in a child
            // refreshes these flags and the summary list.
            RaisePropertyChanged("ShowOptIn");
            RaisePropertyChanged("ShowOptOut");
            RaisePropertyChanged("ShowOptOutBullet");
            RaisePropertyChanged("HasConsentChanges");

            // The gap items compute their visibility from their sources, so they are told to
            // re-raise after counts change.
            RawConsentItems.OfType<VMConsentGroupStartGap>().ToList().ForEach(item => item.RaisePropertiesChanged());
            RawConsentItems.OfType<VMConsentGroupGap>().ToList().ForEach(item => item.RaisePropertiesChanged());

            // The stage 3 summary list is rebuilt on each count update.
            BuildOptedConsentItems();
        }

        // For building the summary that will appear when e signature is selected, this is a condensed version of the RawConsentItems collection which only shows the actual changes
        public ObservableCollection<object> OptedRawConsentItems
        {
            get { return _optedRawConsentItems; }
        }

        private void BuildOptedConsentItems()
        {
            // The summary is rebuilt from scratch each time.
            OptedRawConsentItems.Clear();

            // Grouping by VMConsentType and keeping the keys gives each type with any new opt-in
            // or opt-out once, in the order of its first source.
            foreach (var type in ConsentSources.Where(x => x.NewOptIns.Any() || x.NewOptOuts.Any()).GroupBy(x => x.VMConsentType).Select(g => g.Key).ToList())
            {
                OptedRawConsentItems.Add(type);

                foreach (var src in type.ChannelSources.Where(x => x.HasChanges))
                {
                    // Add a group header ("Public Email", "Sub Channel" etc)
                    if (src.IsBlankSource)
                    {
                        OptedRawConsentItems.Add(new VMConsentGroupStartGap(src));
                    }
                    else
                    {
                        OptedRawConsentItems.Add(src);
                    }

                    // Within a source, changed subscribe lines come first and then unsubscribe
                    // lines; lines A subscribe, B unsubscribe and C subscribe are listed as A, C,
                    // B.
                    ObservableCollection<object> subscribedItems = new ObservableCollection<object>();
                    ObservableCollection<object> unsubscribedItems = new ObservableCollection<object>();

                    // Add all either Subscriped or Unsubscribed lines that have been changed
                    foreach (var grp in src.Groups.Where(g => g.HasChanges))
                    {
                        foreach (var consentLine in grp.Lines.Where(l => l.HasNewState))
                        {
                            if (consentLine.SubscribeState)
                                subscribedItems.Add(consentLine);
                            else
                                unsubscribedItems.Add(consentLine);
                        }
                    }

                    // Borders are set on the combined list so the last line of the source has no
                    // bottom border.
                    var rawConsentItems = subscribedItems.Concat(unsubscribedItems).ToList();
                    SetShowBottomBorderForLines(rawConsentItems);
                    OptedRawConsentItems.AddRange(rawConsentItems);
                }

                // A gap item closes each type block in the summary.
                OptedRawConsentItems.Add(new VMConsentGap());
            }
        }

        private void SetShowBottomBorderForLines(IList<object> rawConsentItems)
        {
            // Non-line entries in the list are skipped but still count for the position; only the
            // item at the last index loses its bottom border.
            for (var i = 0; i < rawConsentItems.Count; i++)
            {
                var consentLine = rawConsentItems[i] as VMConsentLine;

                if (consentLine != null)
                {
                    // For three lines the first two get a bottom border and the third does not.
                    consentLine.ShowBottomBorder = i != rawConsentItems.Count - 1;
                }
            }
        }

        // To show the various items in the Consent Capture stage 1 UI
        public ObservableCollection<object> RawConsentItems
        {
            get { return _rawConsentItems; }
        }

        private void BuildConsentTypes()
        {
            // get rid of old ones
            while (_consentTypes.Count > 0)
            {
                // Old types are cleaned up before removal so they stop reacting to their models;
                // removing one item at a time raises a change event per item.
                _consentTypes[0].Cleanup();
                _consentTypes.RemoveAt(0);
            }

            // get rid of old state items
            while (_consentStateItems.Count > 0)
                _consentStateItems.RemoveAt(0);

            while (ConsentSources.Count > 0)
                ConsentSources.RemoveAt(0);

            // Add the group items (Sources) and the group lines
            while (RawConsentItems.Count > 0)
                RawConsentItems.RemoveAt(0);

            // Types are collected first so they can be sorted before they enter ConsentTypes.
            var vmConsentTypes = new List<VMConsentType>();

            // build new ones from sub-rel
            foreach (var consentType in CurrentHeader.GetChild("consent_type__vr"))
            {
                if (consentType is MConsentType cst)
                {
                    // A subscription option of 1 marks the header as not a consent statement;
                    // null, 2 or any other value marks it as one.
                    var IsConsentStatement = CurrentHeader.subscription_option__v == null || CurrentHeader.subscription_option__v != 1;

                    // Each type receives the account, addresses, the shared consent list and the
                    // commands it uses to call back into this view model.
                    var vmConsentType = new VMConsentType(_account,
                                                          _addresses,
                                                          cst,
                                                          CurrentHeader.allow_confirmation_by_email__v,
                                                          IsConsentStatement,
                                                          CurrentHeader.reject_channel_source_edit_on_cancel__v,
                                                          _IsSafeToQueue,
                                                          _activeConsents,
                                                          _editCommand,
                                                          _finishEditCommand,
                                                          _updateCountsCommand,
                                                          EnsureAllFieldsEnteredCommand,
                                                          _resendDoubleOptin);

                    vmConsentTypes.Add(vmConsentType);
                }
            }

            // Types are ordered by display order with a missing order placed last, then by channel
            // title; orders 2, none and 1 give 1, 2, none.
            foreach (var vmConsentType in vmConsentTypes.OrderBy(x => x.ConsentType.display_order__v.HasValue ? x.ConsentType.display_order__v.Value : int.MaxValue).ThenBy(x => x.ChannelTitle))
            {
                ConsentTypes.Add(vmConsentType);
            }

            // Every source and every line of every type goes into ConsentStateItems, and the
            // sources also into ConsentSources.
            foreach (var type in ConsentTypes)
            {
                // UI lists based on "Channel Sources"
                foreach (var src in type.ChannelSources)
                {
                    ConsentStateItems.Add(src);
                    ConsentSources.Add(src);

                    foreach (var line in src.Lines)
                    {
                        ConsentStateItems.Add(line);
                    }
                }
            }

            // Counts and required flags are refreshed before the first stage list is rebuilt.
            RaisePropertyChanged("ShowRequiredHint");
            UpdateCounts();
            EnsureAllFieldsEntered();

            // Build the RawConsentItems collection - the one that will be bound to the ListView on step 1
            foreach (var consentType in ConsentTypes)
            {
                // The stage 1 list is flat: the type, then per source its start gap or the source
                // itself, then each group followed by its lines, then an optional group gap, and a
                // closing gap per type.
                RawConsentItems.Add(consentType);

                for (var i = 0; i < consentType.ChannelSources.Count; i++)
                {
                    var src = consentType.ChannelSources[i];
                    // For three sources the first two get a bottom divider and the third does not.
                    src.ShowBottomDivider = i != consentType.ChannelSources.Count - 1;


                    // Add a group header ("Public Email", "Sub Channel" etc)
                    if (src.IsBlankSource)
                    {
                        RawConsentItems.Add(new VMConsentGroupStartGap(src));
                    }

                    if (!src.IsBlankSource)
                    {
                        RawConsentItems.Add(src);
                    }

                    foreach (var group in src.Groups)
                    {
                        RawConsentItems.Add(group);

                        ObservableCollection<object> consentLines = new ObservableCollection<object>();

                        foreach (var consentLine in group.Lines)
                        {
                            consentLines.Add(consentLine);
                        }
                        SetShowBottomBorderForLines(consentLines);
                        RawConsentItems.AddRange(consentLines);
                    }

                    // A gap header follows a blank source, or a source with groups and a channel
                    // value; a source with a value and no groups gets none.
                    if (src.IsBlankSource || (src.Groups.Any() && !string.IsNullOrEmpty(src.ChannelValue)))
                    {
                        // Add the gap header ("Products", "Sub Channels" etc).
                        RawConsentItems.Add(new VMConsentGroupGap(src));
                    }
                }

                // Closes the type block.
                RawConsentItems.Add(new VMConsentGap());
            }
        }

        public void SelectDefaultHeaderLanguage()
        {
            // The oldest active header by creation date becomes the default; an empty header list
            // passes null.
            CurrentHeader = _activeHeaders.OrderBy(x => x.created_date__v).FirstOrDefault();
        }

        public ObservableCollection<VMConsentType> ConsentTypes
        {
            get
            {
                return _consentTypes;
            }
        }

        public VMConsentSource ActiveEditSource
        {
            get { return _activeEditSource; }
            set 
            {
                if (_activeEditSource != value)
                {
                    _activeEditSource = value;
                    RaisePropertyChanged("ActiveEditSource");
                }
            }
        }

        bool _showEditPopup;

        public bool ShowEditPopup
        {
            get { return _showEditPopup; }
            set
            {
                if (_showEditPopup != value)
                {
                    _showEditPopup = value;
                    RaisePropertyChanged("ShowEditPopup");
                }
            }
        }

        private void EditSource(VMConsentSource src)
        {
            // Opens the edit popup for the source the child sent through the edit command.
            ActiveEditSource = src;
            ShowEditPopup = true;
        }
  
        private void FinishEditSource(bool IsEdit)
        {
            // Changes are spread only when the edit was confirmed and the source edits a described
            // field.
            if (IsEdit && ActiveEditSource != null && ActiveEditSource.DescribeFieldControl != null)
            {
                // propogate changes between sources, in case fields overlay
                var sobjName = ActiveEditSource.Model.SObjName;
                var fldName = ActiveEditSource.DescribeFieldControl.DefnField.Name;

                foreach (var type in ConsentTypes)
                {
                    // Double opt-in sign options of all types are refreshed after a confirmed
                    // field edit.
                    type.UpdateDoubleOptinSignOptions();
                }

                foreach (var src in ConsentSources)
                {
                    // Other sources bound to the same object and the same field show the new value
                    // and have their consent state cleared, since it referred to the old value.
                    if ((src != ActiveEditSource) && (src.DescribeFieldControl != null))
                    {
                        if ((src.Model.SObjName == sobjName) && (src.DescribeFieldControl.DefnField.Name == fldName))
                        {
                            src.RaiseFieldValueChanged();
                            src.ClearMCStateOnFieldChange();
                        }
                    }
                }
            }

            // The popup is closed and the email info rebuilt for both confirm and cancel.
            ShowEditPopup = false;
            ActiveEditSource = null;
            AccountEmailInfo = new SeltaVo.Utils.AccountEmailInfo(_account, false); // recreate AccountEmailInfo so the latest email values are picked up after an edit.
        }

        private void gatherMCConsentRecords(MAccount account)
        {
            // cache 
            _activeConsents.Clear();

            // The consents cached here feed every VMConsentType built later, so this must run
            // before a header is selected.
            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "multichannel_consent__v";

            HashSet<string> fldNames = new();

            fldNames.UnionWith(_metadataProvider.GetObjectFields("multichannel_consent__v").Select(x => x.Name));
            // the actual signature file is not needed and would just slow things down to download

            if(fldNames.Contains("signature__v"))
                fldNames.Remove("signature__v");

            ds.SelectFields = fldNames;

            // Consents may reference the account by its mobile id, so both ids are matched when
            // one exists.
            if (string.IsNullOrEmpty(account.mobile_id__v))
            {
                ds.WhereClause = $"account__v = '{EscapeSqlValue(account.id)}'";
            }
            else
            {
                ds.WhereClause = $"account__v = '{EscapeSqlValue(account.id)}' OR account__v = '{EscapeSqlValue(account.mobile_id__v)}'";
            }

            // The result type makes the data service build MMultiChannelConsent models, which the
            // cast below needs.
            ds.ResultType = SObjectBuilder.GetModelType("multichannel_consent__v");
            ds.Execute();

            // Today
            var today = DateTime.Now.Date;

            // List of active consents
            var activeConsents = ds.GetSObjects().Cast<MMultiChannelConsent>().OrderByDescending(x => EmailValidation.MCC_CaptureDateTime(x)).ToList();


            // Removing any expired consents
            foreach (var consent in activeConsents)
            {
                // Consents are ordered newest first by the capture time from
                // EmailValidation.MCC_CaptureDateTime; a consent without an expiration date is
                // always kept.
                if (consent.opt_expiration_date__v.HasValue)
                {
                    // The comparison is against midnight today, so a consent expiring yesterday is
                    // dropped and one expiring at any time today is kept.
                    if (consent.opt_expiration_date__v.Value < today)
                    {
                        continue;
                    }
                }
                _activeConsents.Add(consent);
            }

        }
        private void rebuildConsentHeaders(MAccount account)
        {
            // The login user decides below whether staged headers are loaded too.
            var userInfo = MUser.LoginUser;

            // consent lines
            var objTypeIds = _metadataProvider.GetObjectTypes("consent_line__v").Where(x => x.ApiName == "product__v" || 
                                                                                          x.ApiName == "sub_channel__v" || 
                                                                                          x.ApiName == "content_type__v")
                                                                .Select(x => x.Id);

            // Consent lines are limited to the product, sub channel and content type object types
            // and to those active today.
            var lineDS = DataServiceFactory.GetInstance();
            lineDS.ObjectName = "consent_line__v";

            HashSet<string> fldNames = new();
            fldNames.UnionWith(_metadataProvider.GetObjectFields("consent_line__v").Select(x => x.Name));
            // Today's date is formatted with the invariant culture and compared as text with the
            // stored start and end dates; blank dates mean no limit.
            var _idfilter = LocalizationUtils.DateToString(DateTime.Now, CultureInfo.InvariantCulture);

            lineDS.WhereClause = $"object_type__v in {(StringUtils.ToCommaSeperated(objTypeIds))} and " +
                $"(start_date__v = '' or start_date__v <= '{_idfilter}') and " +
                $"(end_date__v = '' or end_date__v >= '{_idfilter}') ";
            
            lineDS.SelectFields = fldNames;

            // Object types of the consent record object are read so that only consent types with a
            // matching consent record type remain.
            var mcConsentFields = _metadataProvider.GetObjectTypes("multichannel_consent__v");

            // consent types
            var objTypeConsentNames = new HashSet<string>(mcConsentFields.Select(x => x.ApiName));

            var consentTypes = _metadataProvider.GetObjectTypes("consent_type__v").ToList();
            // Keeping only shared API names matters because SaveMCConsent looks up the consent
            // record type by the consent type's API name and writes no record without a match.
            objTypeConsentNames.IntersectWith(consentTypes.Select(x => x.ApiName));

            // if the account is set to never use approved email channel approved email MC record types should not be objects that can be consented to in the UI
            if (Account.approved_email_opt_type__v == "never__v")
            {
                objTypeConsentNames.RemoveWhere(x => x == "approved_email__v");
            }

            // if the account is set to never use clm channel clm MC record types should not be objects that can be consented to in the UI
            if (Account.clm_opt_type__v == "never__v")
            {
                objTypeConsentNames.RemoveWhere(x => x == "clm__v");
            }

            // Ids of the consent type object types that remain after the intersection and the
            // account's never opt-outs.
            var objTypeIdsConsentType = consentTypes.Where(x => objTypeConsentNames.Contains(x.ApiName)).Select(x => x.Id);
            var consentTypeDS = DataServiceFactory.GetInstance();
            consentTypeDS.ObjectName = "consent_type__v";
            fldNames = new();
            fldNames.UnionWith(_metadataProvider.GetObjectFields("consent_type__v").Select(x => x.Name));
            consentTypeDS.SelectFields = fldNames;

            consentTypeDS.WhereClause = $"object_type__v in {StringUtils.ToCommaSeperated(objTypeIdsConsentType)}";

            // Lines are attached as children of each consent type, and types as children of each
            // header, both under consent_type__vr, which BuildConsentTypes reads through GetChild.
            consentTypeDS.AddChild("consent_type__vr", lineDS);

            var recordTypes = _metadataProvider.GetObjectTypes("consent_header__v").ToList();
            string qryStr = $"object_type__v in {StringUtils.ToCommaSeperated(recordTypes.Select(x => x.Id))}";

            // Consent admins also see staged headers; other users see active ones only.
            if (userInfo.consent_admin__v)
            {
                qryStr += " AND (consent_header_status__v = 'staged__v' OR consent_header_status__v = 'active__v')";
            }
            else
            {
                qryStr += " AND consent_header_status__v = 'active__v'";
            }

            var headerDS = DataServiceFactory.GetInstance();
            headerDS.ObjectName = "consent_header__v";

            fldNames = new();
            fldNames.UnionWith(_metadataProvider.GetObjectFields("consent_header__v").Select(x => x.Name));
            headerDS.SelectFields = fldNames;
            headerDS.WhereClause = qryStr;

            headerDS.AddChild("consent_type__vr", consentTypeDS);
            headerDS.Execute();

            var headers = headerDS.GetSObjects().Cast<MConsentHeader>().ToList();
            List<MConsentHeader> matches;

            // The user's vcountry__v value is resolved to a country record id once; it is looked
            // up only when the vcountry__v object is described.
            if(string.IsNullOrEmpty(_userCountryId))
            {
                if (!string.IsNullOrEmpty(MUser.LoginUser?.vcountry__v))
                {
                    var match = _metadataProvider.GetDescribeObjectResult("vcountry__v");
                    if (match != null)
                    {
                        // The value is escaped because it is placed inside quotes in the query
                        // text.
                        var matches1 = DataServiceUtils.GetObjectsByQuery("vcountry__v", "id='" + EscapeSqlValue(MUser.LoginUser.vcountry__v) + "'");
                        _userCountryId = matches1.Count > 0 ? matches1[0].id : string.Empty;
                    }
                }              
            }

            // A second id is resolved from the user's two-letter country code, matched without
            // regard to case, on every rebuild.
            string userCountryId = string.Empty;
            if (!string.IsNullOrEmpty(MUser.LoginUser?.country_code__v))
            {
                var match = _metadataProvider.GetDescribeObjectResult("vcountry__v");
                if (match != null)
                {
                    var matches2 = DataServiceUtils.GetObjectsByQuery("vcountry__v", "LOWER(alpha_2_code__v)='" + EscapeSqlValue(MUser.LoginUser.country_code__v.ToLower()) + "'");
                    userCountryId = matches2.Count > 0 ? matches2[0].id : string.Empty;
                }
            }

            // Header selection falls back in order: account country, then the user's country
            // record, then the user's country code; the first non-empty match wins.
            matches = new List<MConsentHeader>();
            if (!string.IsNullOrEmpty(account.vcountry__v))
            {
                // get the target consent headers based on the account country
                matches = headers.Where(x => x.country__v == account.vcountry__v).OrderBy(x => x.LanguageLabel).ToList();
            }

            // Used only when the account has no country or no header matches it.
            if (matches.Count == 0 && !string.IsNullOrEmpty(_userCountryId))
            {
                // get the target consent headers based on the user country id
                matches = headers.Where(x => x.country__v == _userCountryId).OrderBy(x => x.LanguageLabel).ToList();
            }

            // Last fallback; if it also finds nothing, no headers are offered.
            if (matches.Count == 0 && !string.IsNullOrEmpty(userCountryId))
            {
                // get the target consent headers based on the user country code
                matches = headers.Where(x => x.country__v == userCountryId).OrderBy(x => x.LanguageLabel).ToList();
            }

            // Within a country, headers are ordered by language label.
            _activeHeaders.Replace(matches);
        }

        public static bool IsDoubleOptinSupported(MAccount account, MConsentType consentType)
        {
            // Static, so the metadata provider is resolved from the locator instead of the
            // instance field.
            var metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

            //  Do not allow double opt-in if the approved_document__v is not enabled.
            if (metadataProvider.GetDescribeObjectResult(ApprovedEmailObjectName) == null)
            {
                return false;
            }

            //  Do not allow double opt-in if the multichannel_route__v is not enabled.
            if (metadataProvider.GetDescribeObjectResult(MultichannelRoutingObjectName) == null)
            {
                return false;
            }

            // Check for double_opt_in__v field
            if (metadataProvider.GetObjectField(MultichannelRoutingDoubleOptInFieldName, "consent_type__v") == null)
            {
                return false;
            }

            // Check MC for related_transaction_id__v
            var field = metadataProvider.GetObjectField(MultichannelRoutingRelatedTransactionIdFieldName, "multichannel_consent__v");
            // The consent record must have an editable related transaction id, since a pending
            // opt-in stores the sent email id there.
            if (field == null || !field.Editable)
            {
                return false;
            }

            //  Do not allow double opt-in if the sent_email__v is not enabled.
            if (metadataProvider.GetObjectTypeByApiName(MultichannelRoutingDoubleOptInFieldName, OptInEmailObjectName) == null)
            {
                return false;
            }

            //  Check for double opt-in confirmation routing to determine support.
            if (metadataProvider.GetObjectTypeByApiName(MultichannelRoutingDoubleOptInObjectTypeName, MultichannelRoutingObjectName) == null)
            { 
                return false;
            }

            return true;
        }

        private async Task<string> SaveAttachmentFields(string sObjectName, string objectId, string attachmentField, string strVal)
        {
            // The attachment is written to a path generated from the device id and field name.
            var attachFldService = ServiceLocator.Current.GetInstance<IAttachmentFieldService>();
            var deviceId = await ServiceLocator.Current.GetInstance<IAutoSyncDownloadWebApiClient>().GetDeviceIDAsync();
            var saveFilePath = attachFldService.GenerateUploadFilePath(deviceId, attachmentField);

            // Null is returned when the attachment service reports failure; otherwise the caller
            // stores the returned path in the record's field.
            if (!attachFldService.SaveAttachmentField(sObjectName, objectId, attachmentField, Encoding.UTF8.GetBytes(strVal), saveFilePath))
                return null;

            return saveFilePath;
        }

        private async Task<string> GetAttachmentFieldValue(string objectName, string objectId, string fieldName, string fileHandle)
        {
            // Read errors are logged and turned into null, so a missing attachment skips that copy
            // instead of stopping the save.
            try
            {
                var attachFldService = ServiceLocator.Current.GetInstance<IAttachmentFieldService>();
                return await attachFldService.GetAttachmentFieldString(objectName, objectId, fieldName, fileHandle);
            }
            catch (Exception e)
            {
                Logger.WriteException($"GetAttachmentFieldValue failed. Object: {objectName} Id: {objectId} Field: {fieldName}", e);
            }
            return null;
        }

        private async Task SaveMCConsent()
        {
            // New states are grouped by consent type id and source; the anonymous key compares by
            // value, so lines of one type and one source form one group.
            var newItemsGroups = ConsentStateItems.Where(x => x.HasNewState).GroupBy(x => new { cid = x.ConsentType.id, consentSource = x.ConsentSource }).ToList();
            var newMCs = new List<SObject>();

            // Custom fields of the consent record, used below to copy matching custom fields from
            // the consent type.
            var mcFields = _metadataProvider.GetObjectFields("multichannel_consent__v").Where(x => x.IsCustom);

            // Edited source fields are saved before any consent record is built.
            foreach (var src in ConsentSources)
            {
                if (src.HasChanges && src.SourceModified)
                {
                    src.ExecuteSave();
                }
            }

            string receiptEmailId = string.Empty;
            // A receipt email is sent at most once per save, and its id is stamped on every new
            // record.
            if (CanSaveReceiptEmail())
            {
                var receiptEmailIdAsync = await SaveReceiptEmail();
                receiptEmailId = receiptEmailIdAsync;
            }

            string consentConfirmationEmailId = string.Empty;
            // A confirmation email is sent only when email is the chosen confirmation method; the
            // first approved document found is the template.
            if (CanSaveConsentConfirmationEmail(out var confirmationDocIds))
            {
                var consentConfirmationEmailIdAsync = await SaveConsentConfirmationEmail(confirmationDocIds.First(), SelectedEmailInfo, "");
                consentConfirmationEmailId = consentConfirmationEmailIdAsync;
            }

            foreach (var groupItems in newItemsGroups)
            {
                var newItems = groupItems.ToList();

                // GroupBy never yields an empty group, so this check does not fire in practice.
                if (newItems.Count == 0)
                {
                    continue;
                }

                var consentType = newItems[0].ConsentType;
                var vmConsentType = newItems[0].ConsentSource.VMConsentType;

                // Double opt-in runs only when no confirmation email was sent, the header does not
                // allow confirmation by email, the type asks for double opt-in, the metadata
                // supports it and the user did not pick a signature instead; one email is sent per
                // group, not per line.
                string doubleOptInEmailId = string.Empty;
                // Check if double opt in is triggered
                if (string.IsNullOrEmpty(consentConfirmationEmailId) && // Check the ConsentConfirmation for double opt in
                    !CurrentHeader.allow_confirmation_by_email__v &&    // Check the ConsentHeader settings for double opt in
                    consentType.double_opt_in__v &&                     // Check the consentType settings for double opt in
                    IsDoubleOptinSupported(_account, consentType) &&    // Check the vault settings for double opt in
                    !UseSignatureInsteadOfDoubleOptin(vmConsentType))   // Check if use signature instead
                {
                    // A group holding only opt-outs sends no double opt-in email.
                    if (newItems.Any(x => x.SubscribeState))
                    {
                        var MCConsentRecordTypeName = _metadataProvider.GetObjectTypeById(consentType.object_type__v, "consent_type__v")?.ApiName;
                        var firstSource = newItems[0].ConsentSource;
                        // The first line's source supplies the address, object name and field name
                        // for the email.
                        doubleOptInEmailId = await SaveDoubleOptIn(MCConsentRecordTypeName, consentType, new Utils.EmailInfo(firstSource.FieldValue, firstSource.Model?.SObjName, firstSource.FieldName), "");
                    }
                }
                
                // One new consent record is built for each changed line or source in the group.
                foreach (var item in newItems)
                {
                    // if we have any consent fields on the MC object, add them
                    var consentTypeFields = _metadataProvider.GetFieldsOnLayout(item.ConsentType.SObjName, 
                                                                                item.ConsentType.object_type__v)
                                                             .Where(x => x.Name.StartsWith("zvod_consent")).ToList();
                    
                    var consentTypeObjType = _metadataProvider.GetObjectTypeById(item.ConsentType.object_type__v, "consent_type__v");
                    // The record type is found by matching the consent type's object type API name
                    // among the consent record's object types.
                    var mcConsentObjTypeName = _metadataProvider.GetObjectTypeByApiName(consentTypeObjType?.ApiName ?? string.Empty, "multichannel_consent__v");

                    // Items with no matching record type produce no record.
                    if (mcConsentObjTypeName != null)
                    {
                        // newMc.id is used below as the owner of the copied attachments.
                        var newMc = SObjectBuilder.CreateNewInstance("multichannel_consent__v", mcConsentObjTypeName.Id) as MMultiChannelConsent;
                        newMc.channel_value__v = item.ChannelValue;

                        // Source is blank if the value of the referenced field is empty/null
                        newMc.channel_source__v = string.IsNullOrEmpty(item.ChannelValue) ? string.Empty : item.ConsentSource.Source;

                        newMc.consent_type__v = item.ConsentType.id;
                        newMc.consent_header__v = item.ConsentType.consent_header__v;
                        newMc.consent_line__v = item.LineId;

                        // Approved Email send routing information
                        if(item.ConsentSource.VMConsentType.IsApprovedEmailType)
                        {
                            // For approved email types the restriction is copied; marketing also
                            // copies the legacy channel, field clears it, and no restriction
                            // clears both.
                            if (item.ConsentType.consent_restricted_to__v == "marketing__v")
                            {
                                newMc.consent_restricted_to__v = "marketing__v";
                                newMc.legacy_consent_channel__v = item.ConsentType.legacy_consent_channel__v;
                            }
                            else if (item.ConsentType.consent_restricted_to__v == "field__v")
                            {
                                newMc.consent_restricted_to__v = "field__v";
                                newMc.legacy_consent_channel__v = string.Empty;
                            }
                            else
                            {
                                // Nothing is selected
                                newMc.consent_restricted_to__v = string.Empty;
                                newMc.legacy_consent_channel__v = string.Empty;
                            }
                        }
                        
                        // We need to download and then re-upload these attachment field

                        // Disclaimer Attachment (not for Opt Outs if allow_opt_out_disclaimer__v)
                        if (!vmConsentType.AllowOptOutDisclaimer || item.SubscribeState)
                        {
                            // The disclaimer is downloaded from the consent type and saved again
                            // under the new record; opt-outs skip it when the type allows an
                            // opt-out disclaimer.
                            var strVal = await GetAttachmentFieldValue("consent_type__v", item.ConsentType.id, "disclaimer_text_file__v", item.ConsentType.disclaimer_text_file__v);
                            if (!string.IsNullOrEmpty(strVal))
                            {
                                // A failed save gives a null path, which leaves the field null.
                                var filePath = await SaveAttachmentFields("multichannel_consent__v", newMc.id, "disclaimer_text_file__v", strVal);
                                newMc.disclaimer_text_file__v = filePath;
                            }
                        }

                        // The default consent text is read for every item, but is stored only for
                        // opt-ins or when the type has no opt-out disclaimer text.
                        var defaultConsentText = await GetAttachmentFieldValue("consent_type__v", item.ConsentType.id, "zvod_consent_default_consent_text_file__v", item.ConsentType.zvod_consent_default_consent_text_file__v);
                        if (!string.IsNullOrEmpty(defaultConsentText))
                        {
                            if (item.SubscribeState || string.IsNullOrEmpty(consentType.opt_out_disclaimer_text__v))
                            {
                                // Default Consent Text Attachment (not for Opt Outs that carry opt-out disclaimer text)
                                var defaultConsentDatatype = (VMConsentFieldCheckbox)vmConsentType.Fields.FirstOrDefault(x => (x.FieldType == ConsentTypeFieldType.CheckBox || x.FieldType == ConsentTypeFieldType.ActivityCheckBox) && ((VMConsentFieldCheckbox)x).FieldName == "zvod_consent_default_consent_text_file__v");

                                // It is also stored only when the matching consent checkbox was
                                // checked, and goes into default_consent_text_file__v without the
                                // zvod_consent_ prefix.
                                if (defaultConsentDatatype != null && defaultConsentDatatype.IsChecked)
                                {
                                    var filePath = await SaveAttachmentFields("multichannel_consent__v", newMc.id, "default_consent_text_file__v", defaultConsentText);
                                    newMc.default_consent_text_file__v = filePath;
                                }
                            }
                        }
                        // End of attachment fields

                        newMc.product__v = item.ProductId;
                        newMc.detail_group__v = item.ProductDetailGroupId;
                        newMc.sub_channel_key__v = item.SubChannelKey;
                        newMc.content_type__v = item.ContentTypeId;
                        // The record points at the account id, never the mobile id.
                        newMc.account__v = _account.id;

                        //  Add opt-out disclaimer text
                        if (vmConsentType.AllowOptOutDisclaimer && !item.SubscribeState)
                        {
                            // Opt-outs carry the type's opt-out disclaimer text when the type
                            // allows it.
                            newMc.opt_out_disclaimer_text__v = consentType.opt_out_disclaimer_text__v;
                        }

                        // One timestamp serves as capture time, expiry base and signature time for
                        // this record.
                        var now = DateTime.Now;
                        // The capture datetime is the local device date/time when the consent is captured.
                        newMc.capture_datetime__v = now;

                        // Opt Expiry Dates
                        if (item.SubscribeState)
                        {
                            // Expiry is set only for opt-ins; opt-outs and unknown or empty expiry
                            // options get no expiration date.
                            switch (item.ConsentType.consent_expires_in__v)
                            {
                                case "one_year__v":
                                    // Midnight of the capture day one year later minus one second,
                                    // so a capture at any hour of the tenth ends at 23:59:59 on
                                    // the ninth, a year on.
                                    newMc.opt_expiration_date__v = now.Date.AddYears(1).AddSeconds(-1);
                                    break;
                                case "end_of_calendar_year__v":
                                    // The last second of the capture year.
                                    newMc.opt_expiration_date__v = new DateTime(now.Year + 1, 1, 1).AddSeconds(-1);
                                    break;
                                case "end_of_next_calendar_year__v":
                                    // The last second of the year after the capture year.
                                    newMc.opt_expiration_date__v = new DateTime(now.Year + 2, 1, 1).AddSeconds(-1);
                                    break;
                                case "custom_duration__v":
                                    // Without a duration value no expiry is set.
                                    if (item.ConsentType.consent_custom_duration__v.HasValue)
                                    {
                                        // Midnight, a given number of months ahead, minus one day;
                                        // six months from the fifteenth gives the fourteenth, six
                                        // months later at 00:00.
                                        newMc.opt_expiration_date__v = now.Date.AddMonths(item.ConsentType.consent_custom_duration__v.Value).AddDays(-1);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }

                        // consent-type fields are iterated and added (assuming there is a name match and each Field is a custom Field)
                        foreach (var fld in item.ConsentType.CustomFields.Keys)
                        {
                            // A consent type custom field is copied only when the consent record
                            // has a custom field of the same name.
                            if (mcFields.Any(x => x.Name == fld))
                            {
                                newMc.SetValue(fld, item.ConsentType.GetValue(fld));
                            }
                        }

                        // Save the checked consent fields to the MC record
                        foreach (var consentFld in consentTypeFields)
                        {
                            // Fields of the consent type layout whose names start with
                            // zvod_consent are mapped to their checkbox in the type's view model.
                            if (vmConsentType is not null)
                            {
                                var fld = vmConsentType.Fields.FirstOrDefault(x => (x.FieldType == ConsentTypeFieldType.CheckBox || x.FieldType == ConsentTypeFieldType.ActivityCheckBox) && ((VMConsentFieldCheckbox)x).FieldName == consentFld.Name);

                                // As with the disclaimer file, opt-outs skip these fields when the
                                // type allows an opt-out disclaimer.
                                if (!vmConsentType.AllowOptOutDisclaimer || item.SubscribeState)
                                {
                                    // Activity tracking is written for opt-ins only.
                                    if (item.SubscribeState || consentFld.Name != "zvod_consent_activity_tracking__v")
                                    {
                                        // Only checked, non-attachment checkboxes are copied, into
                                        // the field without the prefix:
                                        // zvod_consent_activity_tracking__v becomes
                                        // activity_tracking__v.
                                        if (!consentFld.IsAttachment && fld is VMConsentFieldCheckbox cb && cb.IsChecked)
                                        {
                                            // This sets consent/default-consent/disclaimer without the zvod_consent_ prefix.
                                            newMc.SetValue(consentFld.Name.Replace("zvod_consent_", ""), consentType.GetValue(consentFld.Name));
                                        }
                                    }
                                }

                            }
                        }

                        // Populate the Receipt Email fields on the new MC to reflect that a Request Receipt email was sent
                        if(!string.IsNullOrEmpty(receiptEmailId))
                        {
                            // The same receipt email id fills both the sent email and transaction
                            // id fields.
                            newMc.receipt_email__v = ReceiptEmail;
                            newMc.receipt_sent_email__v = receiptEmailId;
                            newMc.receipt_sent_email_transaction_id__v = receiptEmailId;
                        }

                        // A signature is stored for opt-outs, or for opt-ins when the type does
                        // not use double opt-in instead of a signature.
                        if (vmConsentType.SignatureOnLayout && (!item.SubscribeState || !vmConsentType.DoubleOptInInsteadOfSignature))
                        {
                            // The signature time is the capture time, and it is set only when
                            // signature data exists.
                            if (vmConsentType.SignatureDatetimeOnMCLayout && !string.IsNullOrEmpty(RawSignature))
                            {
                                newMc.signature_datetime__v = now;
                                newMc.signature__v = RawSignature;
                            }

                            // Blank or whitespace paper ids are not stored.
                            if (vmConsentType.PaperConsentIdOnMCLayout && !string.IsNullOrWhiteSpace(PaperConsentId))
                            {
                                newMc.signature_id__v = PaperConsentId;
                            }
                        }

                        // The confirmation email id takes precedence over the group's double
                        // opt-in id.
                        var emailId = !string.IsNullOrEmpty(consentConfirmationEmailId) ? consentConfirmationEmailId : doubleOptInEmailId;
                        // With an email id an opt-in is recorded as pending and linked to that
                        // email; a group's one email id goes on each of its opt-in lines.
                        if (!string.IsNullOrEmpty(emailId) && item.SubscribeState)
                        {
                            newMc.related_transaction_id__v = emailId;
                            newMc.sent_email__v = emailId;
                            newMc.opt_type__v = "opt_in_pending__v";
                        }
                        else if (item.SubscribeState)
                        {
                            // Without any email, an opt-in is recorded directly.
                            newMc.opt_type__v = "opt_in__v";
                        }
                        else
                        {
                            // Opt-outs are always recorded as plain opt-outs with the consent
                            // capture event type, even when an email was sent.
                            newMc.opt_type__v = "opt_out__v";
                            newMc.optout_event_type__v = "consent_capture__v";
                        }

                        newMCs.Add(newMc);
                    }
                }
            }

            // All new records are written in one save call with every consent record field
            // selected.
            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "multichannel_consent__v";

            var fldNames = new HashSet<string>();
            fldNames.UnionWith(_metadataProvider.GetObjectFields("multichannel_consent__v").Select(x => x.Name));
            ds.SelectFields = fldNames;

            // When no items changed the list is empty.
            ds.Save(newMCs);
            SaveMessage = !string.IsNullOrEmpty(consentConfirmationEmailId) ? ConsentConfirmationEmailSentMessage : ConsentChangesSavedMessage;
            // Queued changes are sent right away only when queueing is allowed for this screen.
            if (_IsSafeToQueue)
            {
                RealTimeSyncUtils.TriggerAutoSend();
            }
        }

        private bool CanSaveDoubleOptIn(string ConsentTypeRecordTypeName, MConsentType consentType)
        {
            // Double opt-In emails are stored in the sent_email__v object and 
            //  the routing is stored in the multichannel_route__v object which is multichannel object route
            if (!IsDoubleOptinSupported(_account, consentType))
            {
                return false;
            }

            // query for valid template routing
            var conn = DbFunc.NewPooledConn;
            // Support alone is not enough: a double opt-in confirmation route must exist for this
            // consent type's record type.
            int routingCount = 0;
            // No double opt-in confirmation object type on the route object means no routing, so
            // false is returned.
            var objTypeId = _metadataProvider.GetObjectTypeIdByApi(MultichannelRoutingDoubleOptInObjectTypeName, MultichannelRoutingObjectName);
            if (string.IsNullOrEmpty(objTypeId))
            {
                return false;
            }
            using (conn.Lock())
            {
                // Parameters are bound in order: route object type id, the consent record object
                // name and the consent type record type name.
                var qry = conn.CreateCommand($"select Count() FROM {MultichannelRoutingObjectName} where {SOBJECT_OBJECT_TYPE_FIELD} = ? AND {OBJECT_FIELD}  = ? AND {RECORD_TYPE_NAME_FIELD} = ?");
                qry.Bind(objTypeId);
                qry.Bind("multichannel_consent__v");
                qry.Bind(ConsentTypeRecordTypeName);
                routingCount = qry.ExecuteScalar<int>();
            }

            // Zero matching routes means no template to send.
            if (routingCount < 1)
            {
                return false;
            }

            return true;
        }

        private static string EscapeSqlValue(string value)
        {
            // Doubles single quotes for use inside quoted SQL text: a'b becomes a''b; null stays
            // null.
            return value?.Replace("'", "''");
        }

        private async void ResendDoubleOptIn(object consentSource)
        {
            // The command may receive a source or a single consent line; anything else leaves the
            // locals null and returns.
            VMConsentSource src = null;
            MSentEmail parent = null;
            MConsentType consentType = null;
            if (consentSource is VMConsentSource)
            { 
                src = (VMConsentSource)consentSource;
                parent = src.VMDoubleOptInDetails?.ParentEmail;
                consentType = src.ConsentType;
            }
            else if (consentSource is VMConsentLine)
            { 
                var line = (VMConsentLine)consentSource;
                src = line.Parent;
                parent = line.VMDoubleOptInDetails?.ParentEmail;
                consentType = line.ConsentType;
            }

            // Without the source, its parent email or its consent type there is nothing to resend.
            if (src == null || parent == null || consentType == null)
            {
                return;
            }

            // The consent type's record type API name selects the double opt-in route.
            var conTypeRecordTypeName = _metadataProvider.GetObjectTypeById(consentType.object_type__v, "consent_type__v")?.ApiName;

            if (string.IsNullOrEmpty(conTypeRecordTypeName))
            {
                return;
            }

            var docId = string.Empty;
            // A confirmation email is tried first; the resend flag bypasses the email method check
            // but still needs the confirmation method shown and a selected email.
            if (CanSaveConsentConfirmationEmail(out var approvedDocIds, true))
            {
                docId = await SaveConsentConfirmationEmail(approvedDocIds.First(), new Utils.EmailInfo(src.FieldValue, src.Model.SObjName, src.FieldName), parent.id);
            }
            
            // Only when no confirmation email was sent is a double opt-in email sent, linked to
            // the parent email, and the double opt-in details rebuilt.
            if (string.IsNullOrEmpty(docId))
            {
                await SaveDoubleOptIn(conTypeRecordTypeName, src.ConsentType, new Utils.EmailInfo (src.FieldValue, src.Model.SObjName, src.FieldName), parent.id);

                // A line rebuilds the details on its own source.
                if (consentSource is VMConsentSource)
                { 
                    src.RebuildDoubleOptInDetails();
                }
                else if (consentSource is VMConsentLine)
                { 
                    var line = (VMConsentLine)consentSource;
                    line.ConsentSource.RebuildDoubleOptInDetails();
                }
            }

            // Runs whether or not any email was sent.
            if (_IsSafeToQueue)
            {
                RealTimeSyncUtils.TriggerAutoSend();
            }
        }

        private bool UseSignatureInsteadOfDoubleOptin(VMConsentType vMConsentType)
        {
            // True when the choice between double opt-in and signature is shown and the user left
            // double opt-in off.
            if (vMConsentType.ShowDoubleOptInInsteadOfSignature && !vMConsentType.DoubleOptInInsteadOfSignature)
            {
                return true;
            }
            return false;
        }

        private bool CheckDoubleOptin(object consentSource)
        {
            // Used as the resend command's can-execute check.
            MConsentType consentType = null;
            if (consentSource is VMConsentSource)
            {
                consentType = ((VMConsentSource)consentSource).ConsentType;
            }
            else if (consentSource is VMConsentLine)
            {
                consentType = ((VMConsentLine)consentSource).ConsentType;
            }

            // A parameter that is neither a source nor a line, or has no consent type, leaves the
            // command enabled.
            if (consentType == null)
            {
                return true; // nothing to check
            }

            // A consent type without a record type name disables the command.
            var conTypeRecordTypeName = _metadataProvider.GetObjectTypeById(consentType.object_type__v, "consent_type__v")?.ApiName;
            if (string.IsNullOrEmpty(conTypeRecordTypeName))
            {
                return false;
            }

            // Enabled only when a double opt-in route exists for the type.
            return CanSaveDoubleOptIn(conTypeRecordTypeName, consentType);
        }

        internal async Task<string> SaveDoubleOptIn(string ConsentTypeRecordTypeName, MConsentType consentType, Utils.EmailInfo emailInfo, string parentEmail = "")
        {
            // Double opt-In emails are stored in the multichannel_route__v object routes
            if (!CanSaveDoubleOptIn(ConsentTypeRecordTypeName, consentType))
            {
                return string.Empty;
            }

            // The same route object type id as in CanSaveDoubleOptIn.
            var objTypeId = _metadataProvider.GetObjectTypeIdByApi(MultichannelRoutingDoubleOptInObjectTypeName, MultichannelRoutingObjectName);
            var approvedDocRoutingId = string.Empty;

            // Routes are read for the consent record object, this record type name and the double
            // opt-in route type, with values escaped.
            var findTempateWhereClause =
                $"{OBJECT_FIELD}  = 'multichannel_consent__v' AND " +
                $"{RECORD_TYPE_NAME_FIELD} = '{EscapeSqlValue(ConsentTypeRecordTypeName)}' AND " +
                $"{SOBJECT_OBJECT_TYPE_FIELD} = '{EscapeSqlValue(objTypeId)}'";

            // These are the same three filters CanSaveDoubleOptIn counted with.
            var matches = DataServiceUtils.GetObjectsByQuery(MultichannelRoutingObjectName, findTempateWhereClause).Cast<MMultiChannelRouting>().ToList();

            // A route's language__v holds a picklist label; the label is mapped back to its
            // picklist name before being compared with the header, account and app languages.
            var languagePicklistEntries = _metadataProvider.GetPicklistEntries(ApprovedEmailObjectName, ApprovedEmailLanguageFieldName).ToList();

            // Template order: header language, account language, app language, the default route,
            // then the first route.
            if (matches.Any(x => languagePicklistEntries.FirstOrDefault(p => p.Label == x.language__v)?.Name == _currentHeader.language__v))
            {
                // Get the template that match the Header language first.
                approvedDocRoutingId = (matches.FirstOrDefault(x => languagePicklistEntries.FirstOrDefault(p => p.Label == x.language__v)?.Name == _currentHeader.language__v))?.approved_document__v;
            }
            else if (matches.Any(x => languagePicklistEntries.FirstOrDefault(p => p.Label == x.language__v)?.Name == _account.language__v))
            {
                // Get the template that match the Account language next.
                approvedDocRoutingId = (matches.FirstOrDefault(x => languagePicklistEntries.FirstOrDefault(p => p.Label == x.language__v)?.Name == _account.language__v))?.approved_document__v;
            }
            else if(matches.Any(x => languagePicklistEntries.FirstOrDefault(p => p.Label == x.language__v)?.Name == SeltaVo.Settings.LanguageMapper.ConvertLanguageSysToLanguagePicklist(LocalizationUtils.Language)))
            {
                // Get the template that match the app language.
                approvedDocRoutingId = (matches.FirstOrDefault(x => languagePicklistEntries.FirstOrDefault(p => p.Label == x.language__v)?.Name == SeltaVo.Settings.LanguageMapper.ConvertLanguageSysToLanguagePicklist(LocalizationUtils.Language)))?.approved_document__v;
            }
            else if (matches.Any(x => x.default__v))
            {
                // Or get the default template.
                approvedDocRoutingId = (matches.FirstOrDefault(x => x.default__v))?.approved_document__v;
            }
            else
            {
                // Or get the "first" template.
                approvedDocRoutingId = matches.FirstOrDefault().approved_document__v;
            }

            // A route without an approved document sends nothing.
            if (string.IsNullOrEmpty(approvedDocRoutingId))
            {
                return string.Empty;
            }

            // A preview email view model with the chosen template composes and saves the double
            // opt-in email.
            var emailPreview = new VMPreviewEmail(null)
            {
                IsPreviewMode = true,
                TemplateId = approvedDocRoutingId
            };

            // The returned id is stamped on the new records as the related transaction and sent
            // email.
            return await emailPreview.SaveDoubleOptIn(_account, emailInfo, parentEmail);
        }

        // close the help text
        private void CloseHelp()
        {
            ShowHeaderHelp = false;
        }

        public override void Cleanup()
        {
            // Child types are cleaned up and released after the base cleanup.
            base.Cleanup();
            foreach (var t in _consentTypes)
            {
                t.Cleanup();
            }
            _consentTypes.Clear();
        }

        private void ToggleLock()
        {
            // Locking needs no password; unlocking opens the password dialog with any old error
            // hidden.
            if (!_isLocked)
            {
                IsLocked = true;
            }
            else
            {
                // The error text is cleared each time the dialog opens.
                _lockUIVM.ShowErrorMessage = false;
                _lockUIVM.IsPopupOpen = true;
            }
        }

        private void Unlock(object obj)
        {
            // The dialog passes its own VWarning view, from which the typed password is read.
            VWarning popup = obj as VWarning;
            if (popup == null)
            {
                return;
            }

            UnlockWithPassword(popup.getTextBoxContents());
            // The password box is cleared after every attempt, correct or not.
            popup.ClearPassworkTextBox();
        }

        public void UnlockWithPassword(string password)
        {
            // The typed text is compared with the content of the current credentials' password.
            if (password == AuthenticationManager.Instance.CurrentCredentials.Password?.GetContent())
            {
                _lockUIVM.IsPopupOpen = false;
                IsLocked = false;
                // A pending return to the account is completed once unlocked.
                if (_FinishClicked)
                {
                    _FinishClicked = false;
                    GoBack();
                }
            }
            else
            {
                _lockUIVM.ShowErrorMessage = true;
            }
        }

        private void UnlockCanel()
        {
            // Cancelling also drops a pending return to the account.
            _lockUIVM.IsPopupOpen = false;
            _FinishClicked = false;
        }

        private void GoBack()
        {
            // Close the popup container when on a popup otherwise use the frame to close
            if (_isFromPopup)
            {
                // When shown in a popup, closing the container replaces frame navigation.
                IsPopupContainerOpened = false;
            }
            else
            {
                _navigationService.GoBack();
            }
        }

        private void ConsentFinished()
        {
            // While locked, leaving the screen waits for the password; the request is remembered
            // in _FinishClicked.
            if (IsLocked)
            {
                _FinishClicked = true;
                _lockUIVM.ShowErrorMessage = false;
                _lockUIVM.IsPopupOpen = true;
            }
            else
            {
                GoBack();
            }
        }

        private bool IsEmailConfirmationFieldVisible
        {
            get
            {
                // Reads the current header's object type, so it needs a selected header.
                return _metadataProvider.IsFieldOnEditLayout("consent_header__v", _currentHeader.object_type__v, "allow_confirmation_by_email__v");
            }
        }

        public bool ShowConsentConfirmationMethod
        {
            get
            {
                // Shown only when the header allows confirmation by email, that field is on the
                // header's edit layout and some type has a new opt-in; with no header it is false.
                return (CurrentHeader?.allow_confirmation_by_email__v ?? false) && IsEmailConfirmationFieldVisible && ConsentTypes.Any(x => x.HasNewOptInMC);
            }
        }

        public string ConsentConfirmationMethodLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENT_CONFIRMATION_METHOD, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Consent Confirmation Method"); }
        }

        public string FaceToFaceMethodLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_FACE_TO_FACE_SIGNATURE_METHOD, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Face to Face"); }
        }

        public string EmailMethodLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENT_CONFIRMATION_EMAIL, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Email"); }
        }

        public bool IsFaceToFaceMethodChecked
        {
            get => _isFaceToFaceMethodChecked;
            set
            {
                // The confirmation method choice changes the paper id and receipt visibility, so
                // both are raised when the value changes.
                if (SetProperty(ref _isFaceToFaceMethodChecked, value))
                {
                    RaisePropertyChanged(nameof(ShowPaperConsentId));
                    RaisePropertyChanged(nameof(ShowRequestReceipt));
                }
            }
        }
        
        public bool IsEmailMethodChecked
        {
            get => _isEmailMethodChecked;
            set {
                // Choosing email also reselects the default email address.
                if (SetProperty(ref _isEmailMethodChecked, value))
                {
                    RaisePropertyChanged(nameof(ShowPaperConsentId));
                    RaisePropertyChanged(nameof(ShowRequestReceipt));
                    SetSelectedEmailInfo();
                }
            }
        }

        public SeltaVo.Utils.AccountEmailInfo AccountEmailInfo 
        { 
            get 
            {
                return _AccountEmailInfo;
            } 
            set
            {
                // A new email info object raises receipt visibility and reselects the email.
                if (_AccountEmailInfo != value)
                {
                    _AccountEmailInfo = value;
                    RaisePropertyChanged("AccountEmailInfo");
                    RaisePropertyChanged("ShowRequestReceipt");
                    SetSelectedEmailInfo();
                }
            }
        }

        private List<MMultiChannelRouting> GetEmailReceiptRoutingRecords()
        {
            // Routes of the email receipt type, for the current header's country.
            return GetMultichannelRoutingRecords(EmailReceiptApprovedDocumentObjectName);
        }

        private List<MApprovedDocument> GetEmailReceiptApprovedDocuments(List<MMultiChannelRouting> mcRouting)
        {
            // No routes means no receipt documents.
            if (mcRouting == null || mcRouting.Count == 0)
            {
                return new List<MApprovedDocument>();
            }

            // Get Email_Receipt's ObjectType
            var objectType = _metadataProvider.GetObjectTypeByApiName(EmailReceiptApprovedDocumentObjectName, ApprovedEmailObjectName);
            // Without an email receipt object type on approved documents, no documents qualify.
            if (objectType == null)
            {
                return new List<MApprovedDocument>();
            }

            // query pass all the routing Approved Document Ids
            var service = ServiceLocator.Current.GetInstance<IDataBaseService>();
            // The approved document ids of all routes are joined into one list for the IN clause.
            var approvedDocIds = StringUtils.ToCommaSeperated(mcRouting.Select(x => x.approved_document__v).ToList());
            // Only documents of the email receipt type with approved or staged status are read.
            var sql =
                $"SELECT * FROM {ApprovedEmailObjectName} " +
                $"WHERE {APPROVED_EMAIL_ID_FIELD} IN {approvedDocIds} AND {SOBJECT_OBJECT_TYPE_FIELD} = '{EscapeSqlValue(objectType.id)}' AND " +
                $"({ApprovedEmailStatusField} = '{ApprovedEmailStatusApproved}' OR {ApprovedEmailStatusField} = '{ApprovedEmailStatusStaged}')";

            var approvedEmails = service.Query<MApprovedDocument>(service.MainDbConn, sql).ToList();

            // No approved or staged document leaves the receipt unavailable.
            if (approvedEmails.Count == 0)
            {
                // Return the empty list if "None" is selected as selected email.
                return new List<MApprovedDocument>();
            }

            // Find the approved documents matching, in the following order:
            //      1. Header Language
            //      2. Default
            string[] langs = new string[]
            {
                CurrentHeader.language__v,
            };

            // Documents in the header language win first.
            foreach (var lang in langs)
            {
                var emails = approvedEmails.Where(x => x.language__v == lang).ToList();
                if (emails.Count > 0)
                {
                    return emails;
                }
            }

            // Approved documents search by Default MCR
            var defaultApprovedDocIds = mcRouting.Where(x => x.default__v).Select(x => x.approved_document__v).ToList();
            // Next come documents that routes mark as default; when neither matches, the list is
            // empty and no receipt is offered.
            if (defaultApprovedDocIds.Any())
            {
                var emails = approvedEmails.Where(x => defaultApprovedDocIds.Contains(x.id)).ToList();
                if (emails.Count > 0)
                {
                    return emails;
                }
            }

            return new List<MApprovedDocument>();
        }

        private bool CanShowRequestReceiptBasedOnConsent()
        {
            // Receipt visibility follows the kind of changes: any new subscribe allows it.
            var hasAnySubscribeItem = ConsentStateItems.Any(x => x.HasNewSubscribe);
            var hasAnyUnsubscribeItem = ConsentStateItems.Any(x => x.HasNewUnsubscribe);

            if(hasAnySubscribeItem)
            {
                return true;
            }

            // Only unsubscribes hide the receipt unless the header requires a signature on
            // opt-out.
            if(hasAnyUnsubscribeItem && !hasAnySubscribeItem && !CurrentHeader.signature_required_on_opt_out__v)
            {
                return false;
            }

            // With no changes at all, the receipt is still allowed.
            return true;
        }

        public bool ShowRequestReceipt
        {
            get
            {
                // Choosing email as the confirmation method hides the receipt option.
                if (ShowConsentConfirmationMethod && IsEmailMethodChecked)
                {
                    return false;
                }
                // Visible only when receipt documents can be found.
                return TryGetEmailReceiptDocuments(out var _);
            }
        }

        private bool TryGetEmailReceiptDocuments(out List<string> approvedDocIds)
        {
            // The list is empty on every false return.
            approvedDocIds = new List<string>();

            if (CurrentHeader == null || !IsEmailReceiptSupported)
            {
                return false;
            }

            if (AccountEmailInfo == null)
            {
                return false;
            }

            // A list whose only entries are the None text gives a count of zero and stops here; a
            // null list gives a null count, which is not equal to zero, so it goes on.
            if (AccountEmailInfo.Emails?.Count(x => x.Email != ApprovedEmailUtils.NoneText) == 0)
            {
                return false;
            }

            if (CurrentHeader == null)
            {
                return false;
            }

            // The consent-change rule runs before the database lookups.
            if(!CanShowRequestReceiptBasedOnConsent())
            {
                return false;
            }

            // Routes are read first, then the documents they point to.
            var emailReceiptMCRoutings = GetEmailReceiptRoutingRecords();
            if(emailReceiptMCRoutings.Count == 0)
            {
                return false;
            }

            var emailReceiptApprovedDocuments = GetEmailReceiptApprovedDocuments(emailReceiptMCRoutings);
            if(emailReceiptApprovedDocuments.Count == 0)
            {
                return false;
            }

            // Ids of the matching documents; callers use the first as the template.
            approvedDocIds = emailReceiptApprovedDocuments.Select(x => x.id).ToList();
            return true;
        }

        /// <summary>
        /// Each check below must pass: the approved email receipts setting is nonzero, the approved
        /// document and route objects exist, request_receipt__v exists and is on the current
        /// header's edit layout, the receipt email field is editable, and the route object has a
        /// country field.
        /// </summary>
        public bool IsEmailReceiptSupported
        {
            get
            {
                // The feature needs a feature flag on vault to enable it and vault DD sync to support
                if (TortenexSettings.GetIntegerWithDefault("enable_approved_email_receipts__v", null, null, 0, ApprovedEmailSettingsTable) == 0)
                {
                    return false;
                }

                //  Check support Approved Email 
                if (_metadataProvider.GetDescribeObjectResult(ApprovedEmailObjectName) == null)
                {
                    return false;
                }

                //  Check support Multichannel Route
                if (_metadataProvider.GetDescribeObjectResult(MultichannelRoutingObjectName) == null)
                {
                    return false;
                }

                //  Check support Request Receipt__v feature on Consent Header
                if (_metadataProvider.GetObjectField("request_receipt__v", "consent_header__v") == null)
                {
                    return false;
                }

                //  Check "Request Receipt" shows in edit on Consent Header's current Layout
                if (!_metadataProvider.IsFieldOnEditLayout("consent_header__v", _currentHeader.object_type__v, "request_receipt__v"))
                {
                    // Needs the current header's object type, so a header must be selected.
                    return false;
                }

                // The receipt address is written to the new records, so the field must be
                // editable.
                var @field = _metadataProvider.GetObjectField(ReceiptEmailFieldName, "multichannel_consent__v");
                if (@field == null || !@field.Editable)
                {
                    return false;
                }

                //  Check support country__v on Multichannel Route
                if (_metadataProvider.GetObjectField("country__v", MultichannelRoutingObjectName) == null)
                {
                    return false;
                }

                return true;
            }
        }

        private string _receiptEmail = String.Empty;

        public string ReceiptEmail
        {
            get { return _receiptEmail; }
            set
            {
                // Also raised for AdminEmailmessage, which is empty when no receipt email is set.
                if (_receiptEmail != value)
                {
                    _receiptEmail = value;
                    RaisePropertyChanged("ReceiptEmail");
                    RaisePropertyChanged("AdminEmailmessage");
                }
            }
        }

        RelayCommand _ShowManageEmailPopupCommand = null;

        public RelayCommand ShowManageEmailPopupCommand
        {
            get
            {
                // Also run when the manage-addresses entry is chosen in the email list.
                if (_ShowManageEmailPopupCommand == null)
                {
                    _ShowManageEmailPopupCommand = new RelayCommand(ShowManageEmailPopup);
                }
                return _ShowManageEmailPopupCommand;
            }
        }

        RelayCommand<SeltaVo.Utils.EmailInfo> _EmailSelectedCommand = null;

        public RelayCommand<SeltaVo.Utils.EmailInfo> EmailSelectedCommand
        {
            get
            {
                if (_EmailSelectedCommand == null)
                {
                    _EmailSelectedCommand = new RelayCommand<SeltaVo.Utils.EmailInfo>(EmailSelected);
                }
                return _EmailSelectedCommand;
            }
        }

        SeltaVo.Utils.EmailInfo _previousSelectedEmailInfo;
        SeltaVo.Utils.EmailInfo _selectedEmailInfo;

        bool _isManageEmailAddressesVisible;

        public SeltaVo.Utils.EmailInfo SelectedEmailInfo
        {
            get { return _selectedEmailInfo; }
            set
            {
                // The manage-addresses entry is not remembered, so the last real choice can be
                // restored when the popup closes unchanged.
                if (value != null && value.Email != ApprovedEmailUtils.ManageEmailAddressesText)
                {
                    _previousSelectedEmailInfo = value;
                }
                // Every assignment notifies, even of the same value, which makes the subscription
                // call EmailSelected each time.
                _selectedEmailInfo = value;
                RaisePropertyChanged("SelectedEmailInfo");
            }
        }

        public string ManageEmailAddressesText
        {
            get
            {
                return ApprovedEmailUtils.ManageEmailAddressesText;
            }
        }

        public bool IsManageEmailAddressesVisible
        {
            get { return _isManageEmailAddressesVisible; }
            set
            {
                // Notifies on every assignment, even an unchanged one.
                _isManageEmailAddressesVisible = value;
                RaisePropertyChanged("IsManageEmailAddressesVisible");
            }
        }

        private void SetSelectedEmailInfo(bool setLastSelectedEmail = false)
        {
            // Nothing is selected when the account has no emails.
            var emails = AccountEmailInfo?.Emails;
            if (emails == null || !emails.Any())
            {
                return;
            }

            var defaultEmail = emails.FirstOrDefault();
            if (defaultEmail == null)
            {
                return;
            }

            // Restoring looks for the email with the same source as the last real choice; if none
            // is found the selection is left as it is.
            if (setLastSelectedEmail)
            {
                var lastSelectedEmail = _previousSelectedEmailInfo != null ? emails.FirstOrDefault(x => x.Source == _previousSelectedEmailInfo.Source) : null;
                if (lastSelectedEmail != null)
                {
                    SelectedEmailInfo = lastSelectedEmail;
                    IsManageEmailAddressesVisible = false;
                }
                return;
            }

            // When the first entry is the None text, it is selected and the manage link is shown
            // so the user can add an address.
            if (defaultEmail.Email == ApprovedEmailUtils.NoneText)
            {
                SelectedEmailInfo = defaultEmail;
                IsManageEmailAddressesVisible = true;
                return;
            }

            // Otherwise the choice is the last edited address from the manage popup, then the
            // account's primary email field, then the first entry.
            var primaryEmailSourceName = "account__v.email_cda__v";
            var primaryEmail = emails.FirstOrDefault(x => x.Source == primaryEmailSourceName);

            // The last edited record counts only when it carries email data, and it is matched by
            // the edited property name.
            var lastEditedEmail = LastEditedRecord != null && !string.IsNullOrWhiteSpace(LastEditedRecord.EmailData) ? emails.FirstOrDefault(x => x.Source == LastEditedProperty) : null;
            SelectedEmailInfo = lastEditedEmail ?? primaryEmail ?? defaultEmail;
            IsManageEmailAddressesVisible = false;
        }

        string _receiptEmailLabel;

        public string ReceiptEmailLabel
        {
            get
            {
                // Cached once, as with the paper consent id label.
                if (_receiptEmailLabel == null)
                {
                    var @field = _metadataProvider.GetFieldDefn("multichannel_consent__v", ReceiptEmailFieldName);

                    if (@field != null)
                    {
                        _receiptEmailLabel = @field.Label;
                    }
                    else
                    {
                        _receiptEmailLabel = String.Empty;
                    }
                }
                return _receiptEmailLabel;
            }
        }

        private void EmailSelected(SeltaVo.Utils.EmailInfo emailInfo)
        {
            // Choosing the manage entry opens the popup instead of changing the receipt address.
            if (emailInfo?.Email == ApprovedEmailUtils.ManageEmailAddressesText)
            {
                ShowManageEmailPopup();
                return;
            }
            // The backing field is set directly so the setter does not notify again.
            _selectedEmailInfo = emailInfo;
            // ReceiptEmail follows the selected address, and becomes null when nothing is
            // selected.
            ReceiptEmail = emailInfo?.Email;
        }

        private void ShowManageEmailPopup()
        {
            // The popup needs an account to manage.
            if (AccountEmailInfo == null || AccountEmailInfo.Account == null)
            {
                return;
            }

            // Email fields edited on this screen are passed as keys of the form model id, dot,
            // field name, so the popup can show these values.
            HashSet<string> recentlyEditedValues = new();
            
            foreach (var cs in ConsentSources)
            {
                if (cs.HasChanges && cs.DescribeFieldControl != null && cs.DescribeFieldControl.DefnField.IsEmail && !string.IsNullOrEmpty(cs.FieldValue))
                {
                    recentlyEditedValues.Add(cs.Model.id + "." + cs.DescribeFieldControl.DefnField.Name);
                }
            }

            var popup = ApprovedEmailUtils.ManageEmailAddressesPopup(AccountEmailInfo.Account, false, null, recentlyEditedValues);
            // The handler unsubscribes itself when the popup closes.
            popup.Closed += ManageEmailPopup_Closed;
            popup.IsOpen = true;
        }

        public ManageableEmailSource LastEditedRecord { get; set; }

        public string LastEditedProperty { get; set; }


        private void ManageEmailPopup_Closed(object sender, object e)
        {
            // The account is reloaded from storage to read values changed in the popup.
            MAccount acct = DataServiceUtils.GetObjectFromId("account__v", AccountEmailInfo.Account.id) as MAccount; 

            var popup = sender as Popup;
            if (popup != null)
            {
                popup.Closed -= ManageEmailPopup_Closed;
            }

            List<VMConsentSource> lst;

            if ((popup.Child != null))
            {
                var p = popup.Child as ManageEmailAddresses;
                if (p != null)
                {
                    var vm = p.DataContext as VMManageEmailAddresses;
                    if (vm != null)
                    {
                        // The last edited record and property guide SetSelectedEmailInfo toward
                        // the address just edited.
                        LastEditedRecord = vm.Info?.LastEditedRecord;
                        LastEditedProperty = vm.Info?.LastEditedProperty;
                    }

                    // An unchanged popup only restores the previous selection.
                    if (!p.IsChanged)
                    {
                        SetSelectedEmailInfo(true);
                        return;
                    }
                }
            }

            // Changed: sources not being edited on this screen take the reloaded values.
            lst = new();

            HashSet<string> fldNames = new();
            
            // A source being edited on this screen keeps its value, and later sources with the
            // same source name are skipped too.
            foreach (var cs in ConsentSources)
            {
                if (fldNames.Contains(cs.ConsentSource?.Source))
                {
                    continue;
                }
                if (cs.SourceModified)
                {
                    fldNames.Add(cs.ConsentSource?.Source);
                    continue;
                }
                if (cs.DescribeFieldControl == null)
                {
                    continue;
                }

                var fldName = cs.DescribeFieldControl.DefnField.Name;

                // Account fields are copied from the reloaded account into the model the sources
                // share.
                if (cs.Model == _account)
                {
                    _account.SetValue(fldName, acct.GetValue(fldName));
                    lst.Add(cs);
                    continue;
                }
                // Address fields are copied from the stored address record into the loaded
                // address.
                if (Addresses.Contains<SObject>(cs.Model))
                {
                    var addr = (MAddress)cs.Model;
                    var mobileAddress = DataServiceUtils.GetObjectFromId("address__v", addr.id) as MAddress;
                    addr.SetValue(fldName, mobileAddress.GetValue(fldName));
                    lst.Add(cs);
                    continue;
                }
            }

            // The email info is rebuilt after the values are copied, which reselects the email.
            AccountEmailInfo = new SeltaVo.Utils.AccountEmailInfo(_account, false);

            // Sources are told of their new values only after the email info is rebuilt.
            foreach (var cs in lst)
            {
                cs.RaiseFieldValueChanged();
            }
        }

        public bool CanSaveReceiptEmail()
        {
            return CanSaveReceiptEmail(out _);
        }

        public bool CanSaveReceiptEmail(out List<string> approvedDocIds)
        {
            approvedDocIds = new List<string>();
            // Not saved when email is the confirmation method, since that path sends a
            // confirmation email instead.
            if (ShowConsentConfirmationMethod && IsEmailMethodChecked)
            {
                return false;
            }
            // An empty address or the None text means no receipt.
            if (string.IsNullOrEmpty(ReceiptEmail) || ReceiptEmail == ApprovedEmailUtils.NoneText)
            {
                return false;
            }

            if (!TryGetEmailReceiptDocuments(out var approvedDocs) || !approvedDocs.Any())
            {
                return false;
            }

            approvedDocIds = approvedDocs;
            return true;
        }

        public async Task<string> SaveReceiptEmail()
        {
            if (!CanSaveReceiptEmail(out var approvedDocs))
            {
                return string.Empty;
            }

            // The first receipt document is the template.
            var emailPreview = new VMPreviewEmail(null)
            {
                IsPreviewMode = true,
                TemplateId = approvedDocs.First()
            };

            // The receipt goes to the selected email and is tied to the consent record object.
            return await emailPreview.SaveReceiptEmail(AccountEmailInfo.Account, _selectedEmailInfo, "multichannel_consent__v", string.Empty);
        }
        public bool IsAdminModeActive
        {
            get
            {
                // Admin mode applies to approved email admins, or to anyone when a test address is
                // set.
                var testEmail = TortenexSettings.GetSetting(ApprovedEmailTestAddressSetting, ApprovedEmailSettingsTable);
                return ApprovedEmailUtils.IsUserApprovedEmailAdmin() || !String.IsNullOrEmpty(testEmail);
            }
        }

        public string AdminEmailmessage
        {
            get
            {
                var msgCatalog = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_APPROVED_EMAIL_TEST_MODE_MSG, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "ALERT: All outbound emails will be sent to {0}, and will not be sent to the Account email addresses.");
                
                // Without a receipt address the alert is empty.
                if (string.IsNullOrEmpty(ReceiptEmail))
                {
                    return string.Empty;
                }

                var emailTo = string.Empty;

                var testEmail = TortenexSettings.GetSetting(ApprovedEmailTestAddressSetting, ApprovedEmailSettingsTable);
                bool isAdmin = ApprovedEmailUtils.IsUserApprovedEmailAdmin();

                // A test address wins; without one, an admin's own user email is used; for others
                // the placeholder becomes empty.
                if (string.IsNullOrEmpty(testEmail))
                {
                    if (isAdmin)
                    {
                        emailTo = _metadataProvider.GetUserInfo().userEmail;
                    }
                }
                else
                {
                    emailTo = testEmail;
                }

                // The {0} placeholder in the catalog text takes the target address.
                return msgCatalog.Replace("{0}", emailTo);
            }
        }

        private List<MMultiChannelRouting> GetMultichannelRoutingRecords(string mcRoutingObjectTypeName)
        {
            // Get ApprovedDocument's ObjectType
            var objectType = _metadataProvider.GetObjectTypeByApiName(mcRoutingObjectTypeName, MultichannelRoutingObjectName);
            // An unknown route type gives no routes.
            if (objectType == null)
            {
                return new List<MMultiChannelRouting>();
            }

            // query for valid template routing
            var service = ServiceLocator.Current.GetInstance<IDataBaseService>();
            // Routes must target the consent record object, this route type, a blank record type
            // name and the header's country.
            var sql =
                $"SELECT * FROM {MultichannelRoutingObjectName} " +
                $"WHERE {OBJECT_FIELD} = 'multichannel_consent__v' AND {SOBJECT_OBJECT_TYPE_FIELD} = '{EscapeSqlValue(objectType.id)}' AND {RECORD_TYPE_NAME_FIELD} = '' AND {MultiChannelRouteCountryFieldName} = '{EscapeSqlValue(CurrentHeader.country__v)}'";

            return service.Query<MMultiChannelRouting>(service.MainDbConn, sql).ToList();
        }

        private List<MApprovedDocument> GetApprovedDocuments(List<MMultiChannelRouting> mcRouting, string approvedEmailTypeName = null)
        {
            if (mcRouting == null || mcRouting.Count == 0)
            {
                return new List<MApprovedDocument>();
            }

            var objectTypeId = string.Empty;
            // The object type filter is added only when a type name is given; without it any
            // approved document type qualifies.
            if (!string.IsNullOrEmpty(approvedEmailTypeName))
            {
                // Get an Approved Document's ObjectType
                var objectType = _metadataProvider.GetObjectTypeByApiName(approvedEmailTypeName, ApprovedEmailObjectName);
                if (objectType == null)
                {
                    return new List<MApprovedDocument>();
                }

                objectTypeId = objectType.id;
            }

            // query pass all the routing Approved Document Ids
            var service = ServiceLocator.Current.GetInstance<IDataBaseService>();
            // The approved document ids of all routes form the IN list.
            var approvedDocIds = StringUtils.ToCommaSeperated(mcRouting.Select(x => x.approved_document__v).ToList());

            // Empty when no type name was given.
            var objectTypeWhereClause = !string.IsNullOrEmpty(approvedEmailTypeName) ? $"{SOBJECT_OBJECT_TYPE_FIELD} = '{EscapeSqlValue(objectTypeId)}' AND " : string.Empty;

            var sql =
                $"SELECT * FROM {ApprovedEmailObjectName} " +
                $"WHERE {APPROVED_EMAIL_ID_FIELD} IN {approvedDocIds} AND " +
                $"{objectTypeWhereClause}" +
                $"({ApprovedEmailStatusField} = '{ApprovedEmailStatusApproved}' OR {ApprovedEmailStatusField} = '{ApprovedEmailStatusStaged}')";

            // Only approved or staged documents are read.
            var approvedEmails = service.Query<MApprovedDocument>(service.MainDbConn, sql).ToList();

            if (approvedEmails.Count == 0)
            {
                // Return the empty list if "None" is selected as selected email.
                return new List<MApprovedDocument>();
            }

            // Iterate all ApprovedEmail and find the first approved document matches in the following orders:
            //      1. Header Language
            //      2. Account Language
            //      3. User Language
            //      4. Default
            //      5. First
            string[] langs = new string[]
            {
                CurrentHeader.language__v,
                this.Account.language__v,
                SeltaVo.Settings.LanguageMapper.ConvertLanguageSysToLanguagePicklist(_userInfo.userLanguage)
            };

            // Documents in the header, account or user language are tried in that order; the first
            // language with any match wins.
            foreach (var lang in langs)
            {
                var emails = approvedEmails.Where(x => x.language__v == lang).ToList();
                if (emails.Count > 0)
                {
                    return emails;
                }
            }

            // Approved documents search by Default MCR
            var defaultApprovedDocIds = mcRouting.Where(x => x.default__v).Select(x => x.approved_document__v).ToList();
            // Next come documents that routes mark as default; failing that, every document is
            // returned, ordered by vault_document_id__v from highest to lowest.
            if (defaultApprovedDocIds.Any())
            {
                var emails = approvedEmails.Where(x => defaultApprovedDocIds.Contains(x.id)).ToList();
                if (emails.Count > 0)
                {
                    return emails;
                }
            }

            // Approved documents search by Vault ID, newest to oldest
            return approvedEmails.OrderByDescending(x => x.vault_document_id__v).ToList();
        }

        private List<string> GetApprovedDocumentIdsFromMCRouting(string mcRoutingObjectTypeName)
        {
            // Returns an empty list when there are no routes or no documents.
            var approvedDocIds = new List<string>();

            var emailReceiptMCRoutings = GetMultichannelRoutingRecords(mcRoutingObjectTypeName);
            if (emailReceiptMCRoutings.Count == 0)
            {
                return approvedDocIds;
            }
            var emailReceiptApprovedDocuments = GetApprovedDocuments(emailReceiptMCRoutings);
            if (emailReceiptApprovedDocuments.Count == 0)
            {
                return approvedDocIds;
            }
            approvedDocIds = emailReceiptApprovedDocuments.Select(x => x.id).ToList();
            return approvedDocIds;
        }

        private List<string> GetApprovedDocumentIdsForConsentConfirmationEmail()
        {
            // Confirmation templates come from the consent confirmation route type.
            return GetApprovedDocumentIdsFromMCRouting(ApprovedEmailConsentConfirmationObjectName);
        }

        private bool CanSaveConsentConfirmationEmail(out List<string> approvedDocIds, bool isResendConfirmation = false)
        {
            approvedDocIds = new List<string>();
            // Needs the confirmation method shown and either email chosen or a resend in progress.
            if (ShowConsentConfirmationMethod && (IsEmailMethodChecked || isResendConfirmation))
            {
                // A selected email address is also needed.
                if (!string.IsNullOrEmpty(SelectedEmailInfo?.Email))
                {
                    approvedDocIds = GetApprovedDocumentIdsForConsentConfirmationEmail();
                    return approvedDocIds.Count > 0;
                }
            }

            return false;
        }

        internal async Task<string> SaveConsentConfirmationEmail(string approvedEmailId, Utils.EmailInfo emailInfo, string parentEmail = "")
        {
            // No template id means nothing is sent.
            if (string.IsNullOrEmpty(approvedEmailId))
            {
                return string.Empty;
            }

            var emailPreview = new VMPreviewEmail(null)
            {
                IsPreviewMode = true,
                TemplateId = approvedEmailId
            };

            // The confirmation email is built and saved through the same double opt-in method of
            // the preview view model.
            return await emailPreview.SaveDoubleOptIn(_account, emailInfo, parentEmail);
        }
    }
}
