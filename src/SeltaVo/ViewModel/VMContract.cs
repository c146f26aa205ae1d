/*
 * Edits and signs a contract together with its single contract partner. InitInstance either loads
 * an existing contract and its first partner or copies a template contract into the model and
 * creates a new partner. PostInitInstance then resolves the account and, through postInitForEdit,
 * fills the shared product dictionary, the available template lines, the contract lines and the
 * product search. InitInstance must run before PostInitInstance, because the later steps read
 * ContractPartner and TemplateContract. DoSave stamps statuses according to the command, attaches
 * the view-model lines to the contract, saves attachments, the contract and the partner, and can
 * also complete a linked call objective.
 */
using SeltaVo.Metadata;
using SeltaVo.Metadata.Fields;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Repository.OrderManagement;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.Localization;
using SeltaVo.View.Contract;
using SeltaVo.ViewModel.Contracts;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.MultichannelActivities;
using SeltaVo.ViewModel.NotesAndAttachments;
using System.Collections.Generic;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using SeltaVo.Shell;
using System.Threading.Tasks;
using System.Collections.Specialized;
using SeltaVoData.DAO;
using Tortenex.CrmDesktop.Common;
using Microsoft.UI.Xaml;
using SeltaVo.View.Metadata.Contract;
using CommunityToolkit.Mvvm.Input;
using UserManager = SeltaVo.View.Login.LoginManager;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Universal;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.ViewModel
{
    /// <summary>
    /// ViewModel for Contract objects. This is the main ViewModel for viewing Contract
    /// and its related object Contract_Partner__v. Contract_Partner__v also has its own
    /// ViewModel to assist in the presentation of those values.
    /// </summary>
    public class VMContract : VMBase
    {
        /// <summary>
        /// Resolved once from the global service locator when the object is built; in this class it
        /// is used only by UserName to turn the current user id into a display name.
        /// </summary>
        private readonly IMetadataDbService _metadataDbService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataDbService>();

        #region Constructors

        public VMContract()
            : base()
        {
            // Seeds the language prompt with the catalog text, falling back to "Language"; once a
            // language is chosen, the SignatureLanguageMessage setter replaces it with that
            // language's label.
            _SignatureLanguageMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_LANGUAGE_FILTER, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Language");
        }

        #endregion

        #region Properties

        #region Published Properties

        /// <summary>
        /// Set by LoadFromTemplate; InitProducts reads this contract's contract_lines__vr whenever
        /// an existing contract is not being loaded, and LoadTemplateAttachments copies from it
        /// only while template__v is true.
        /// </summary>
        public MContract TemplateContract { get; set; }

        /// <summary>
        /// InitInstance first points this at the repository copy or at the model, but
        /// PostInitInstance reassigns it to the model, so after initialisation it is always the
        /// edited model object.
        /// </summary>
        public MContract Contract { get; set; }

        /// <summary>
        /// Filled by InitProducts from the template's lines; InitAvailableLines turns each entry
        /// into an AgreementLine.
        /// </summary>
        public List<SObject> TemplateLines { get; set; }

        /// <summary>
        /// The only partner this view model handles: the first child of contract_partners__vr for
        /// an existing contract, or a freshly built record for a template copy.
        /// </summary>
        public MContractPartner ContractPartner { get; set; }

        /// <summary>
        /// When set, signing writes the partner's user signature into this record; when null,
        /// DoSave creates a new user_detail__v record for the current user instead.
        /// </summary>
        public MUserDetail UserDetail { get; set; }
        /// <summary>
        /// When present, validation and the partner save are handed to this view model and the
        /// clone-validation flag is mirrored onto it; the attachment commands also use it while the
        /// partner tab is displayed.
        /// </summary>
        public VMContractPartner CPVMForTabView { get; set;}

        /// <summary>
        /// Created by postInitForEdit only when InitializeOverride is true; InitContractPartner
        /// does nothing while it is null.
        /// </summary>
        public ContractPartnerObjectView ContractPartnerObjView { get; set; }

        /// <summary>
        /// Taken from the "CallObjective" init parameter; when the contract is saved as an
        /// agreement, DoSave links the contract to this objective and saves the objective's call
        /// report.
        /// </summary>
        internal VMCallObjectiveInCallReport CallObjective { get; set; }

        /// <summary>
        /// In postInitForEdit, outside edit mode this flag stops all line and product setup; in
        /// edit mode it additionally builds the partner object view.
        /// </summary>
        public bool InitializeOverride { get; set; }

        public bool ForSign { get; set; }

        public bool SigningForUser { get; set; }

        /// <summary>
        /// Null means "not computed yet": the first read evaluates CanSign once and caches the
        /// answer, so later metadata changes are not seen unless the setter assigns a new value.
        /// </summary>
        private bool? _showSign = null;
        public bool ShowSign
        {
            get
            {
                if (_showSign == null)
                {
                    _showSign = false;
                    if (CanSign()) _showSign = true;
                }

                return (bool)_showSign;
            }
            set
            {
                // Comparing the nullable cache with the new value means a set before the first
                // read still raises a change, while setting the already cached value raises
                // nothing.
                if (_showSign != value)
                {
                    _showSign = value;
                    RaisePropertyChanged("ShowSign");
                }
            }
        }

        private bool _forEventSpeakerContract;
        public bool ForEventSpeakerContract
        {
            get
            {
                return _forEventSpeakerContract;
            }
            set
            {
                if (_forEventSpeakerContract != value)
                {
                    _forEventSpeakerContract = value;
                    RaisePropertyChanged("ForEventSpeakerContract");
                    // CompanyName is derived from this flag, so both notifications are needed for
                    // bound views to refresh the company header.
                    RaisePropertyChanged("CompanyName");
                }
            }
        }

        /// <summary>
        /// Event speaker contracts take the company fields from the event-management catalog, all
        /// others from the order-management catalog; a missing message yields an empty string
        /// instead of null.
        /// </summary>
        public string CompanyName
        {
            get
            {
                if (ForEventSpeakerContract)
                {
                    return MessageManager.getMessageCatalog("COMPANY_FIELDS_FOR_PRINT", MessageCatalogConstants.MSG_CAT_EM) ?? String.Empty;
                }

                return MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_OM_COMPANY_FIELDS, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT) ?? String.Empty;
            }
        }

        public bool ShowMoreActionsButton
        {
            get
            {
                // The button appears only outside the search view, with a line selected and at
                // least one record error; only the SelectedLine setter raises a change for this
                // property.
                return !InSearchView && SelectedLine != null && RecordErrors.Count > 0;
            }
        }


        public string MoreActionsButtonLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("MORE_COMMANDS", MessageCatalogConstants.MSG_CAT_COMMON, "More...");
            }
        }
        
        private string _accountName;
        public String AccountName
        {
            get
            {
                return _accountName;
            }
            // Raises a change on every assignment, even when the name is unchanged.
            set
            {
                _accountName = value;
                RaisePropertyChanged("AccountName");
            }
        }


        public String UserName
        {
            get
            {
                // Queried on each read: the current user id is looked up in user__sys, so the
                // value tracks the logged-in user rather than a cached copy.
                GetUserInfoResult user = MetadataProvider.GetUserInfo();
                return _metadataDbService.GetObjectNameFromId("user__sys", user.userId);
            }
        }


        private bool? _allowUserSignature = null;
        /// <summary>
        /// Computed once and cached; the GridLength columns and DoSave cast it to bool, and it is
        /// never left null after the first read.
        /// </summary>
        public bool? AllowUserSignature
        {
            get
            {
                if (_allowUserSignature == null)
                {
                    // The signature is captured only when the user can both create and update
                    // user_detail__v, user_signature__v is editable on both objects, and the field
                    // is on the partner's view layout for its object type.
                    if (MetadataProvider.CanCreate("user_detail__v") && MetadataProvider.CanUpdate("user_detail__v"))
                    {
                        Field userDetailField = MetadataProvider.GetObjectField("user_signature__v", "user_detail__v");
                        Field contractPartnerField = MetadataProvider.GetObjectField("user_signature__v", "contract_partner__v");
                        // This check reads ContractPartner.object_type__v, so the first read must
                        // happen after a partner has been assigned.
                        if (userDetailField != null && userDetailField.Editable && contractPartnerField != null && contractPartnerField.Editable && MetadataProvider.IsFieldOnViewLayout("contract_partner__v", ContractPartner.object_type__v, "user_signature__v"))
                        {
                            _allowUserSignature = true;
                        }
                        else
                        {
                            _allowUserSignature = false;
                        }

                    }
                    else
                    {
                        _allowUserSignature = false;
                    }
                }

                return _allowUserSignature;
            }
        }

        private string _disclaimer;
        private LanguagesDisclaimers _languageDisclaimer;
        /// <summary>
        /// Works in two modes decided by whether the signature_page__v object is described; without
        /// it the text is cached in _disclaimer, with it the text comes from the per-language
        /// disclaimers.
        /// </summary>
        public string Disclaimer
        {
            get
            {
                if (MetadataProvider.GetDescribeObjectResult("signature_page__v") == null)
                {
                    // Without signature pages the first computed text is reused for the view
                    // model's lifetime; the contract's own disclaimer wins over the
                    // tortenex_settings__v default.
                    if (_disclaimer != null) return _disclaimer;

                    if (string.IsNullOrEmpty(Contract.disclaimer__v))
                    {
                        _disclaimer = TortenexSettings.GetTextWithDefault("contract_disclaimer__v", String.Empty, "tortenex_settings__v");
                    }
                    else
                    {
                        _disclaimer = Contract.disclaimer__v;
                    }

                    return _disclaimer;
                }

                // With signature pages, a disclaimer stored on the contract still takes precedence
                // over any language choice.
                if (!string.IsNullOrEmpty(Contract.disclaimer__v))
                {
                    return Contract.disclaimer__v;
                }

                // A chosen language reads from _languageDisclaimer, which PostInitInstance builds
                // from the account whenever signature pages are described.
                if (_SelectedLanguage != null) return _languageDisclaimer.GetDisclaimerByLanguage(_SelectedLanguage.LanguageCode);

                // Fallback construction from the partner's account, so Languages below has a
                // source even if PostInitInstance did not build one.
                if (_languageDisclaimer == null)
                {
                    _languageDisclaimer = new LanguagesDisclaimers(ContractPartner.account__v, SignaturePageTypes.contract__v);
                }
                string defaultLanguageCode = _languageDisclaimer.GetDefaultDisclaimerLanguage();
                // Picks the language matching the default code and writes the backing field
                // directly, so no change notification fires and the language prompt text is not
                // updated here.
                _SelectedLanguage = Languages.FirstOrDefault(x => x.LanguageCode == defaultLanguageCode);

                if (_SelectedLanguage != null) return _languageDisclaimer.GetDisclaimerByLanguage(_SelectedLanguage.LanguageCode);

                return string.Empty;
            }
        }

        private List<SignaturePageLanguage> _languages;
        public List<SignaturePageLanguage> Languages
        {
            get
            {
                // Built once from _languageDisclaimer on first read; replacing _languageDisclaimer
                // afterwards does not refresh this list.
                if (_languages == null) _languages = _languageDisclaimer.GetLanguages();
                return _languages;
            }
        }

        public bool LanguageIconVisibility
        {
            get
            {
                // The language picker is hidden whenever the contract carries its own disclaimer,
                // because that text is shown regardless of language.
                if (Contract != null && !string.IsNullOrEmpty(Contract.disclaimer__v)) return false;
                // Otherwise it is shown only when signature pages are described and at least one
                // language is available; for example, zero languages hide it.
                return MetadataProvider.GetDescribeObjectResult("signature_page__v") != null && Languages.Count > 0;
            }
        }

        private string _SignatureLanguageMessage;
        public string SignatureLanguageMessage
        {
            get
            {
                return _SignatureLanguageMessage;
            }
            set
            {
                // The assigned value is ignored and the label of the current language is used; the
                // SelectedLanguage setter assigns its backing field first so both agree.
                _SignatureLanguageMessage = _SelectedLanguage.Label;
                RaisePropertyChanged("SignatureLanguageMessage");
            }
        }

        private SignaturePageLanguage _SelectedLanguage;
        public SignaturePageLanguage SelectedLanguage
        {
            get
            {
                return _SelectedLanguage;
            }
            set
            {
                // A new language updates the prompt text and raises Disclaimer so bound views
                // fetch the text for that language.
                if (_SelectedLanguage != value)
                {
                    _SelectedLanguage = value;
                    SignatureLanguageMessage = SelectedLanguage.Label;
                    RaisePropertyChanged("SelectedLanguage");
                    RaisePropertyChanged("Disclaimer");

                }
            }
        }

        internal bool DeleteLinesOnly = false;

        /// <summary>
        /// Comes from the "AccountId" init parameter, the contract's account__vr parent, or, for an
        /// existing contract, the partner's account__v, in that order.
        /// </summary>
        private MAccount Account { get; set; }

        /// <summary>
        /// Template lines not yet added to the contract, kept in display order by
        /// GetIndexForInsert.
        /// </summary>
        public ObservableCollection<AgreementLine> AvailableLines => this._availableLines;

        public ObservableCollection<VMContractLine> ContractLines
        {
            get
            {
                return this._lines;
            }
        }

        /// <summary>
        /// Gets the contract lines as a list.
        /// </summary>
        /// <value>
        /// The contract lines as a list.
        /// </value>
        public IEnumerable<VMContractLine> SafeContractLines
        {
            get
            {
                // Returns a snapshot copy, so callers can loop over it while ContractLines itself
                // is being changed, as the RLSelectedLine setter does.
                return ContractLines.ToList();
            }
        }

        public List<MObjectType> ObjectTypes
        {
            get
            {
                return this._objectTypes;
            }
        }

        public bool UseNavigateBack { get; set; }

        public override bool InCloneValidation
        {
            get
            {
                return base.InCloneValidation;
            }
            set
            {
                // Clone validation is forwarded so the partner view model skips its writes in the
                // same pass as this one.
                base.InCloneValidation = value;
                if (CPVMForTabView != null) CPVMForTabView.InCloneValidation = value;
                // The call report follows the same value, so leaving clone validation resets it.
                if (CallObjective?.CallReport != null) CallObjective.CallReport.InCloneValidation = value;
            }
        }

        /// <summary>
        /// Built in postInitForEdit with this view model; InsertLine removes chosen lines from its
        /// available list.
        /// </summary>
        public ContractProductSearch ProductSearch { get; set; }

        List<MMySetupProduct> _myProductSetup;
        public List<MMySetupProduct> MyProductSetup
        {
            get
            {
                // Loaded from the repository on first use and then reused; HasProductInMySetup
                // checks every product against this list.
                if (_myProductSetup == null)
                {
                    _myProductSetup = RepoProducts.GetMySetups();
                    return _myProductSetup;
                }
                return _myProductSetup;
            }
        }

        /// <summary>
        /// Keyed by product id; filled by InitProducts from the template's lines and topped up by
        /// InitContractLines for any line product not already present.
        /// </summary>
        public Dictionary<string, ContractProduct> Products
        {
            get
            {
                return _products;
            }
        }

        public List<GroupProduct> GroupProducts
        {
            get
            {
                return _groupProducts;
            }
        }

        public List<MProduct> BrandProducts
        {
            get
            {
                return _brandProducts;
            }
        }

        public GridLength UserSignatureColumn1
        {
            get
            {
                // With a user signature the first column takes 0.33 star and column four collapses
                // to zero; without it both take 0.165 star, so together they always span 0.33
                // star.
                if ((bool)AllowUserSignature)
                {
                    return new GridLength(0.33, GridUnitType.Star);
                }

                return new GridLength(0.165, GridUnitType.Star);                
            }
        }

        public GridLength UserSignatureColumn4
        {
            get
            {
                if ((bool)AllowUserSignature)
                {
                    return new GridLength(0);
                }

                return new GridLength(0.165, GridUnitType.Star);                               
            }
        }

        private string _linesLabel;
        public string LinesLabel
        {
            get
            {
                return _linesLabel;
            }
            set
            {
                if (_linesLabel != value)
                {
                    _linesLabel = value;
                    RaisePropertyChanged("LinesLabel");
                }
            }
        }

        private VMContractLine _selectedLine;
        public VMContractLine SelectedLine
        {
            get
            {
                return _selectedLine;
            }
            set
            {
                if (_selectedLine != value)
                {
                    _selectedLine = value;
                    RaisePropertyChanged("SelectedLine");
                    // ShowMoreActionsButton depends on the selected line, so it is re-announced
                    // with it.
                    RaisePropertyChanged("ShowMoreActionsButton");
                }
            }
        }

        private VMContractLine _RLselectedLine;
        public VMContractLine RLSelectedLine
        {
            get
            {
                return _RLselectedLine;
            }
            set
            {
                if (_RLselectedLine != value)
                {
                    // Clearing the selection unticks the previously selected line; switching to
                    // another line does not clear the old line's flag here.
                    if (_RLselectedLine != null && value == null) _RLselectedLine.IsRLSelected = false;
                    
                    _RLselectedLine = value;
                    RaisePropertyChanged("RLSelectedLine");

                    // Any change of the related-list selection hides the delete button on every
                    // line.
                    foreach (VMContractLine line in SafeContractLines)
                    {
                        line.ShowDelete = false;
                    }
                }
            }
        }

        /// <summary>
        /// Starts true, which keeps the more-actions button hidden until the view leaves search
        /// mode.
        /// </summary>
        internal bool InSearchView = true;

        #endregion

        #region Other Properties

        /// <summary>
        /// Set when editing an existing contract; it skips the template-based product and
        /// available-line setup and makes the partner tab the related object shown.
        /// </summary>
        private bool _loadExisting = false;

        public bool LoadExisting
        {
            get { return _loadExisting; }
            set { _loadExisting = value; }
        }

        /// <summary>
        /// Set when an unlocked contract is reopened for editing; DoSave then marks the partner as
        /// changed so its cleared signature fields are written.
        /// </summary>
        public bool IsFromUnlockAndEdit
        {
            get;
            set;
        }
        private bool _loadedFromTemplate = false;

        private readonly ObservableCollection<VMContract.AgreementLine> _availableLines = new ObservableCollection<VMContract.AgreementLine>();

        private readonly ObservableCollection<VMContractLine> _lines = new ObservableCollection<VMContractLine>();

        private readonly List<MObjectType> _objectTypes = new List<MObjectType>();

        private readonly Dictionary<string, ContractProduct> _products = new Dictionary<string, ContractProduct>();

        private readonly List<GroupProduct> _groupProducts = new List<GroupProduct>();

        private readonly List<MProduct> _brandProducts = new List<MProduct>();

        #endregion

        #endregion

        #region Events - Collection Update

        /// <summary>
        /// Keeps the label count in step with the line list; postInitForEdit subscribes this
        /// handler only after the initial lines are loaded.
        /// </summary>
        private void ContractLines_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            LinesLabel = this._msgLinesLabel.Replace("{0}", _lines.Count.ToString());
        }

        #endregion

        public bool CanSign()
        {
            // Signing is offered only with a partner present, both signature fields described on
            // contract_partner__v, and signature_datetime__v on the partner's view layout for its
            // object type.
            if (ContractPartner != null && MetadataProvider.GetObjectField("signature__v", "contract_partner__v") != null && MetadataProvider.GetObjectField("signature_datetime__v", "contract_partner__v") != null && MetadataProvider.IsFieldOnViewLayout("contract_partner__v", ContractPartner.object_type__v, "signature_datetime__v"))
            {
                return true;
            }
            return false;

        }

        #region Initialization

        internal override async void InitInstance(Dictionary<string, object> initParams)
        {
            base.InitInstance(initParams);

            if (initParams != null)
            {
                object contractId;
                // Without an explicit "ContractId" the model's own id is used; a non-string or
                // empty id skips contract loading entirely.
                if (!initParams.TryGetValue("ContractId", out contractId))
                    contractId = this.Model.id;
                if (!String.IsNullOrEmpty(contractId as String))
                {
                    // The "LoadExistingContract" key alone selects edit mode; its value is never
                    // read.
                    if (initParams.ContainsKey("LoadExistingContract")) // Used for editing existing contract
                    {
                        _loadExisting = true;
                        Contract = RepoContract.GetContract(contractId as String);
                        var contractPartnerList = Contract.GetChild("contract_partners__vr");
                        ContractPartner = contractPartnerList.FirstOrDefault() as MContractPartner;
                        // Reopening a signed contract resets the partner to saved__v and clears
                        // every signature field, so it has to be signed again.
                        if(initParams.ContainsKey("IsFromUnlockAndEdit") && ContractPartner!=null)
                        {
                            ContractPartner.user_signature__v = null;
                            ContractPartner.signature__v = null;
                            ContractPartner.acknowledgment__v = false;
                            ContractPartner.signee__v = null;
                            ContractPartner.contract_partner_status__v = "saved__v";
                            ContractPartner.signature_datetime__v = null;
                            ContractPartner.disclaimer__v = null;
                            IsFromUnlockAndEdit = true;
                        }
                    }
                    else
                    {
                        // Any other contract id is treated as a template; LoadFromTemplate copies
                        // it only when its template__v flag is set.
                        LoadFromTemplate(contractId);
                    }
                }
                object accountId;
                if (initParams.TryGetValue("AccountId", out accountId))
                {
                    string id = accountId as String;
                    if (String.IsNullOrEmpty(id) == false)
                    {
                        // The account is fetched with every query field of account__v; an empty id
                        // leaves Account unset for PostInitInstance to resolve.
                        var accountObject = DataServiceUtils.GetObjectFromId("account__v", id, MetadataProvider.GetQueryFields("account__v"));
                        if (accountObject != null)
                            Account = accountObject as MAccount;
                    }
                }

                object callObjectiveObj;
                if(initParams.TryGetValue("CallObjective", out callObjectiveObj))
                {
                    CallObjective = callObjectiveObj as VMCallObjectiveInCallReport;
                    // TemplateContract is only known here if LoadFromTemplate ran earlier in this
                    // method, so the objective points at the template only when one was loaded.
                    if (string.IsNullOrEmpty(CallObjective.Objective.contract__v) && TemplateContract != null)
                    {
                        CallObjective.Objective.contract__v = TemplateContract.id;
                    }
                }
            }
        }

        /// <summary>
        /// Copies a template's attachments as new attachments of this contract; both attachment
        /// lists are cleared first, so calling it again replaces the copies rather than adding
        /// more.
        /// </summary>
        public async Task LoadTemplateAttachments()
        {
            if (TemplateContract?.template__v == true)
            {
                List<MAttachment> templateAttachs = AttachmentAndContentDocumentUtil.GetAttachmentAndContentDocumentForSObject(TemplateContract, true);
                PhotoAttachments.Clear();
                Attachments.Clear();
                foreach (MAttachment attach in templateAttachs)
                {
                    // Attachments whose body is not in memory are read from their file and stored
                    // base64-encoded, so the copy carries the content; a null read leaves the body
                    // empty.
                    if (string.IsNullOrEmpty(attach.Body))
                    {
                        byte[] downloadResult = await attach.getContentBytesFromFile();
                        if (downloadResult != null)
                        {
                            attach.Body = Convert.ToBase64String(downloadResult);
                        }
                    }

                    MAttachment cloned = attach.Clone() as MAttachment;
                    // The copy keeps the template attachment's id in DownloadId before receiving
                    // its own new id.
                    cloned.DownloadId = attach.id;
                    // Model ids longer than 20 characters are replaced by the model's mobile_id__v
                    // as the parent id of the copy.
                    if (this.Model.id.Length > 20)
                        cloned.ParentId = this.Model.mobile_id__v;
                    else
                        cloned.ParentId = this.Model.id;
                    cloned.SetNewId();
                    // The new name is the current time as a database string, an underscore,
                    // "contract__v" and the source file's extension.
                    cloned.name__v = String.Format("{0}_{1}{2}", LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now), "contract__v", attach.ContentExtension);
                    // Each copy gets its own VMAttachment wrapper in Attachments and, for image
                    // extensions, a second wrapper over the same model in PhotoAttachments.
                    Attachments.InsertByOrder(new VMAttachment(cloned, this));

                    if (attach.IsImageFileExtension())
                    {
                        PhotoAttachments.InsertByOrder(new VMAttachment(cloned, this));
                    }
                }
            }
        }

        private String _msgLinesLabel;
        /// <summary>
        /// Turns the model into a new agreement based on a template; a contract that is not a
        /// template leaves Contract, ContractPartner and the child lists untouched.
        /// </summary>
        private void LoadFromTemplate(object contractId)
        {
            TemplateContract = RepoContract.GetContract(contractId as String);

            if (TemplateContract.template__v)
            {
                Contract = this.Model as MContract;

                Contract.name__v = TemplateContract.name__v;
                Contract.template_name__v = TemplateContract.template_name__v;
                Contract.object_type__v = TemplateContract.object_type__v;
                Contract.start_date__v = TemplateContract.start_date__v;
                Contract.end_date__v = TemplateContract.end_date__v;
                Contract.disclaimer__v = TemplateContract.disclaimer__v;
                Contract.wholesaler__v = TemplateContract.wholesaler__v;
                Contract.CustomFields = TemplateContract.CustomFields;
                Contract.agreement__v = true;
                Contract.device_type__v = "winmodern__v";
                Contract.product_bound__v = TemplateContract.product_bound__v;
                // Status starts empty and the owner is the current user, so DoSave decides the
                // status from the command used.
                Contract.contract_status__v = String.Empty;
                Contract.ownerid__v = MetadataProvider.GetUserInfo()?.userId;
                

                _loadedFromTemplate = true;

                // The partner's object type is the active contract_partner__v type with the same
                // API name as the template's contract type.
                ContractPartner = SObjectBuilder.CreateNewInstance("contract_partner__v", 
                            MetadataProvider.GetObjectTypeIdByApi(
                                MetadataProvider.GetObjectTypeApiNameById(
                                    TemplateContract.object_type__v, "contract__v", Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.ActiveOnly), "contract_partner__v", Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.ActiveOnly)) as MContractPartner;                 
                ContractPartner.agreement__v = true;
                ContractPartner.contract__v = Contract.id;
                ContractPartner.start_date__v = Contract.start_date__v;
                ContractPartner.end_date__v = Contract.end_date__v;
                ContractPartner.device_type__v = "winmodern__v";
                ContractPartner.ownerid__v = Contract.ownerid__v;

                // Empty child lists give DoSave and InitContractLines a contract_lines__vr list to
                // work on for the new contract.
                Contract.Children.Add("contract_lines__vr", new List<SObject>());
                Contract.Children.Add("contract_partner__vr", new List<SObject>());
            }
        }

        #endregion


        /// <summary>
        /// Resolves the account, first from the contract's parent reference and then, for an
        /// existing contract, from the partner's account__v. If no account is found, the method
        /// returns before any line or partner setup is done.
        /// </summary>
        internal override void PostInitInstance()
        {
            if (!Initialized)
            {
                base.PostInitInstance();

                // Whatever InitInstance assigned, Contract becomes the model from here on.
                Contract = this.Model as MContract;
                if (Contract == null)
                    return;

                if(Contract.GetParent("account__vr")!=null && Account == null)
                {
                    Account = Contract.GetParent("account__vr") as MAccount;
                }
                if (Account == null)
                {
                    if (_loadExisting && ContractPartner != null)
                    {
                        var accountObject = DataServiceUtils.GetObjectFromId("account__v", ContractPartner.account__v, MetadataProvider.GetQueryFields("account__v"));
                        if (accountObject != null)
                            Account = accountObject as MAccount;
                    }
                    if (Account == null)
                    {
                        return;
                    }
                }
                    
                // The partner is tied to the resolved account; this line reads ContractPartner, so
                // InitInstance must have set one by now.
                ContractPartner.account__v = Account.id;
                
                if(MetadataProvider.GetDescribeObjectResult("signature_page__v") != null)
                { 
                    // Built only when signature pages are described; Disclaimer, Languages and the
                    // Sign path of DoSave read this instance.
                    _languageDisclaimer = new LanguagesDisclaimers(Account.id, SignaturePageTypes.contract__v);
                }

                postInitForEdit();
            }
        }

        public override string GetTitle()
        {
            // The account name becomes the title only once both the account and the contract are
            // known.
            if (Account == null || Contract == null)
            {
                return base.GetTitle();
            }
            else
            {
                return Account.name__v;
            }
        }

        public override bool DoSave(bool allowAutoSend = true)
        {
            // Save keeps both records at saved__v, while Sign clears the template flag and moves
            // both to signed__v.
            if (this.CommandName == KnownCommand.Save)
            {
                Contract.contract_status__v = "saved__v";
                ContractPartner.contract_partner_status__v = "saved__v";
            }
            else if (this.CommandName == KnownCommand.Sign)
            {
                Contract.template__v = false;
                Contract.contract_status__v = "signed__v";
                ContractPartner.contract_partner_status__v = "signed__v";

                // When signing, a language chosen on a described signature page supplies the
                // partner's disclaimer; otherwise the contract disclaimer, or the
                // tortenex_settings__v default when that is empty, is stored.
                if (MetadataProvider.GetDescribeObjectResult("signature_page__v") != null && SelectedLanguage != null)
                {
                    ContractPartner.disclaimer__v = _languageDisclaimer.GetDisclaimerByLanguage(_SelectedLanguage.LanguageCode);
                }
                else if (string.IsNullOrEmpty(Contract.disclaimer__v))
                { 
                    ContractPartner.disclaimer__v = TortenexSettings.GetTextWithDefault("contract_disclaimer__v", String.Empty, "tortenex_settings__v");
                }
                else
                {
                    ContractPartner.disclaimer__v = Contract.disclaimer__v;
                }

                // The signing time is the local clock at save time.
                ContractPartner.signature_datetime__v = DateTime.Now;
                // During clone validation the user-detail write is skipped; it happens only for a
                // real sign with user signatures allowed and a non-empty captured signature.
                if (!InCloneValidation)
                {
                    if ((bool)AllowUserSignature && !String.IsNullOrEmpty(ContractPartner.user_signature__v))
                    {
                        if (UserDetail != null)
                        {
                            UserDetail.user_signature__v = ContractPartner.user_signature__v;
                            // save user signature string in user_detail record.
                            IDataService dataService = DataServiceFactory.GetInstance();
                            dataService.ObjectName = "user_detail__v";
                            dataService.SelectFields = new HashSet<string>() { "user_signature__v" };
                            // Only user_signature__v is selected, so an existing detail record is
                            // saved with just that field.
                            dataService.Save(UserDetail);
                        }
                        else
                        {
                            MUserDetail userDetail = SObjectBuilder.CreateNewInstance("user_detail__v", null) as MUserDetail;
                            userDetail.user__v = MetadataProvider.GetUserInfo()?.userId;
                            userDetail.user_signature__v = ContractPartner.user_signature__v;

                            // save user signature string in user_detail record.
                            IDataService dataService = DataServiceFactory.GetInstance();
                            dataService.ObjectName = "user_detail__v";
                            dataService.SelectFields = new HashSet<string>() { "user__v", "user_signature__v" };
                            // A new detail record is saved with its user link and the signature.
                            dataService.Save(userDetail);
                        }
                   
                    }
                }

            }

            if (VMState == eObjectState.New && ContractPartner != null && string.IsNullOrEmpty(ContractPartner.user__v))
            {
                // New partners without a user default to the logged-in user.
                ContractPartner.user__v = MUser.LoginUser.id;
            }

            // The view-model lines are appended to the contract's child list. A line that is
            // already in that list is not added again.
            List<SObject> lines = Contract.GetChild("contract_lines__vr");
            foreach (VMContractLine vmLine in this._lines)
            {
                (vmLine.Model as MContractLine).contract__v = Contract.id;
                if (!lines.Contains(vmLine.Model as MContractLine))
                    lines.Add((vmLine.Model as MContractLine));
            }

            // If any line changed, the contract is flagged as changed so the save also reaches its
            // contract_lines__vr children.
            if (!Contract.IsChanged_vod)
            {
                if (lines.FirstOrDefault(x => x.IsChanged_vod) != null)
                {
                    Contract.IsChanged_vod = true;
                }
            }

            if (IsFromUnlockAndEdit)
                ContractPartner.IsChanged_vod = true;

            SavePhotoAttachmentsIfNeeded();

            // Contracts derived from a template are always saved as agreements.
            if (TemplateContract?.template__v == true)
            {
                Contract.agreement__v = true;
            }

            // Only agreements save the contract and complete the call objective; the partner is
            // saved below in every case.
            if (Contract.agreement__v)
            {
                if (CallObjective != null)
                {
                    // A recurring child objective links the contract to its parent objective; any
                    // other objective links by its own id.
                    if (CallObjective.Objective.IsRecurringChild && !string.IsNullOrEmpty(CallObjective.Objective.parent_objective__v))
                    {
                        Contract.call_objective__v = CallObjective.Objective.parent_objective__v;
                    }
                    else
                    {
                        Contract.call_objective__v = CallObjective.Objective.id;
                    }
                    CallObjective.Selected = true;
                    CallObjective.Completed = true;
                    // The call report is saved without auto-send.
                    CallObjective.CallReport.DoSave(false);
                }

                saveContract();
                // After saving, navigation returns to the partner's view unless a return state was
                // already set.
                if (ContractPartner != null && ReturnState == null)
                {
                    ReturnState = new TortenexNavigationState("contract_partner__v", ContractPartner.id, this.ContractPartner.object_type__v, eObjectState.View);
                }
            }
            saveContractPartner();

            // Callers such as the call report flow pass false to suppress the automatic send.
            if (allowAutoSend) AutoSendSave();

            // Returns true on every path.
            return true;
        }

        protected override void SavePhotoAttachmentsIfNeeded()
        {
            // Every item in Attachments, photos included, is saved, but only when attachments are
            // on the layout, the list is non-empty and this is not a clone-validation pass.
            if (DescrPageControl.IsAttachmentOnLayout)
            {
                if (Attachments?.Count > 0)
                {
                    if (!InCloneValidation)
                    {
                        foreach (VMAttachment attach in Attachments)
                        {
                            AttachmentAndContentDocumentUtil.DoAttachmentAndContentDocumentSave(attach.Attachment);
                        }
                    }
                }
            }
        }

        private void saveContract()
        {
            if (InCloneValidation) return;

            // The contract is saved together with its contract_lines__vr children, as listed by
            // RelatedChildrenToSave.
            DataSvc.Save(Contract, RelatedChildrenToSave());
        }

        private void saveContractPartner()
        {
            // With a partner view model, the clone flag is copied first so its save behaves like
            // this one; without it the partner is saved directly with all of its query fields.
            if (CPVMForTabView != null)
            {
                CPVMForTabView.InCloneValidation = InCloneValidation;
                CPVMForTabView.DoSave(false);
            }
            else
            {
                if (InCloneValidation) return;
                IDataService dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "contract_partner__v";
                dataService.SelectFields = MetadataProvider.GetQueryFields("contract_partner__v");
                dataService.Save(ContractPartner);
            }
        }

        protected override ISet<string> RelatedChildrenToSave()
        {
            // Lines are the only child relation saved along with the contract.
            return new HashSet<String>() { "contract_lines__vr" };
        }

        internal override void NavigateBacktoReturnState()
        {
            // Returning to a call report reopens that call in edit mode with its record type,
            // replacing the stored state.
            if (ReturnState.ReturnVM != null && ReturnState.ReturnVM is VMCallReport)
            {
                VMCallReport returnObj = ReturnState.ReturnVM as VMCallReport;
                ReturnState = new TortenexNavigationState("call2__v", returnObj.Model.id, returnObj.RecordTypeId, eObjectState.Edit);

            }
            base.NavigateBacktoReturnState();
        }

        private void postInitForEdit()
        {
            // Outside edit mode with InitializeOverride set, all line and product setup is skipped
            // and LinesLabel stays unset.
            if (!IsEditMode() && InitializeOverride) return;
            // The label pattern is read before the lines are loaded, because the label is computed
            // from it below.
            _msgLinesLabel = MessageManager.getMessageCatalogWithDefault("CONTRACT_LINES_WITH_COUNT", MessageCatalogConstants.MSG_CAT_CONTRACTS, "Contract Lines {0}");

            initDefaultFields();
            // Products must be loaded before groups and available lines, since both read
            // _products; existing contracts skip this template-based setup.
            if (!_loadExisting)
            {                
                InitProducts();
                InitProductGroups();
                InitAvailableLines();
            }
            // Lines come after the product setup so their products are usually found in _products
            // already.
            InitContractLines();            
            ProductSearch = new ContractProductSearch(this);
            ProductSearch.InitProductSearch();
            // Subscribing after the initial load avoids updating the label once per line during
            // setup; the label is computed once right after.
            ContractLines.CollectionChanged += ContractLines_CollectionChanged;
            LinesLabel = this._msgLinesLabel.Replace("{0}", _lines.Count.ToString());

            if (InitializeOverride)
            {
                ContractPartnerObjView = new ContractPartnerObjectView();
                InitContractPartner();
            }

            if (_loadExisting)
                RelatedObjToDisplay = "contract_partner__v";
        }

        private void InitProductGroups()
        {
            // Nothing is grouped when there are no products or when setup is skipped.
            if ((!IsEditMode() && InitializeOverride) || _products.Count == 0) return;

            _brandProducts.Clear();
            foreach (KeyValuePair<string, ContractProduct> entry in _products)
            {
                // Brands are collected once each, only from non-group products the user has in
                // their setup.
                if (!_brandProducts.Contains(entry.Value.Brand) &&
                    !(entry.Value.IsGroup) &&
                    HasProductInMySetup(entry.Value))
                {
                    _brandProducts.Add(entry.Value.Brand);
                }
            }

            _groupProducts.Clear();
            List<String> productIds = new List<string>();

            foreach (KeyValuePair<string, ContractProduct> entry in Products)
            {
                if (HasProductInMySetup(entry.Value))
                    productIds.Add(entry.Key);
            }

            // Groups are requested only for products in the user's setup, then brands are sorted
            // and groups ordered by GroupProduct.Compare.
            foreach (GroupProduct group in RepoOrderProducts.GetProductGroups(productIds))
            {
                _groupProducts.Add(group);
            }

            _brandProducts.Sort();
            _groupProducts.Sort(GroupProduct.Compare);

            //Set GroupIds property on ContractProduct
            foreach (KeyValuePair<string, ContractProduct> entry in _products)
            {
                ContractProduct product = entry.Value;
                product.GroupIds.Clear();
                // Each product's GroupIds is rebuilt from scratch with every group whose children
                // include the product's id.
                foreach (GroupProduct group in this._groupProducts.Where(x => x.Children.Contains(product.Product.id)))
                {
                    product.GroupIds.Add(group.Product.id);
                }
            }
        }

        public void InitContractPartner()
        {
            if (ContractPartnerObjView != null)
            {
                ContractPartnerObjView.ContractPartner = this.ContractPartner;
                ContractPartnerObjView.VMContract = this;
                // The object view receives the partner and this view model before it builds its
                // view.
                ContractPartnerObjView.GetObjectView();
                
            }
        }

        #region Init Methods

        private void InitProducts()
        {
            // The dictionary is rebuilt from the template's line products; a later entry for the
            // same key overwrites an earlier one.
            this._products.Clear();

            TemplateLines = TemplateContract.GetChild("contract_lines__vr");
            List<String> productIds = new List<string>();
            foreach (MContractLine line in TemplateLines)
            {
                productIds.Add(line.product__v);
            }

            foreach (KeyValuePair<string, ContractProduct> entry in RepoContractProducts.GetContractProducts(productIds))
            {
                this._products[entry.Key] = entry.Value;
            }
        }

        private void InitAvailableLines()
        {
            // One AgreementLine per template line; a product missing from Products leaves
            // ContractProduct null and the line is still offered.
            foreach (MContractLine line in TemplateLines)
            {
                VMContract.AgreementLine al = new VMContract.AgreementLine();
                al.Line = line;

                ContractProduct cp;
                if (Products.TryGetValue(line.product__v, out cp))
                {
                    al.ContractProduct = cp;
                    // Lines for products outside the user's setup are left out of the available
                    // list.
                    if (!HasProductInMySetup(cp))
                        continue; //The user does not have this product
                }

                int insertIndexAvailableLine = GetIndexForInsert(al);
                _availableLines.Insert(insertIndexAvailableLine, al);
            }
        }

        bool HasProductInMySetup(ContractProduct cp)
        {
            // A line without product data, and any DDM product, counts as available.
            if (cp == null) return true;

            if (cp.Product.eProductType == EnumProductType.Ddm)
            {
                return true;
            }
            // A child product is checked through its parent: for example, product P with parent A
            // is available whenever the setup contains A, whatever the setup says about P.
            if (cp.Product != null && !String.IsNullOrEmpty(cp.Product.parent_product__v))
            {
                string parentProductId = cp.Product.parent_product__v;
                if (MyProductSetup.FirstOrDefault(x => x.Product.id == parentProductId) != null) return true;
            }
            else if (MyProductSetup.FirstOrDefault(x => x.Product.id == cp.Product.id) != null)
                return true;

            return false;
        }

        internal int GetIndexForInsert(AgreementLine al)
        {
            // Lines whose product has a sort code are placed by code; all others are placed by
            // name among the uncoded product lines.
            if (al.ContractProduct != null && 
                al.ContractProduct.Product != null && 
                !String.IsNullOrEmpty(al.ContractProduct.Product.sort_code__v))
                return GetIndexFromSortCodeVod(al.ContractProduct.Product);

            // Otherwise sort by name (less -> higher on the list)
            int i = 0;
            for (; i < _availableLines.Count; i++)
            {
                // Coded lines and lines without product data are stepped over; the new line goes
                // before the first uncoded product whose name sorts after it, or before the first
                // uncoded product when it has no product itself.
                if (_availableLines[i].ContractProduct != null &&
                    _availableLines[i].ContractProduct.Product != null && 
                    String.IsNullOrEmpty(_availableLines[i].ContractProduct.Product.sort_code__v) && 
                    (al.ContractProduct == null || 
                     SObject.CompareByName(al.ContractProduct.Product, _availableLines[i].ContractProduct.Product) < 0))
                {
                    break;
                }
            }
            // Example: for [coded "A", uncoded "Beta"], inserting uncoded "Alpha" skips index 0
            // and stops at 1, giving index 1; with no stopping point it goes at the end.
            return i;
        }

        /// <summary>
        /// Places a coded product among the leading coded lines using String.Compare on the codes,
        /// then name order for equal codes.
        /// </summary>
        private int GetIndexFromSortCodeVod(MProduct product)
        {
            int i = 0;
            bool skippedNull = false;
            for (; i < _availableLines.Count; i++)
            {
                if (_availableLines[i].ContractProduct == null)
                {
                    // A line without product data ends the coded block, as does a line whose
                    // product has no sort code below.
                    break;
                }

                if (_availableLines[i].ContractProduct.Product != null)
                {
                    string i_sort_code = _availableLines[i].ContractProduct.Product.sort_code__v;

                    if (String.IsNullOrEmpty(i_sort_code))
                    {
                        break;
                    }

                    else
                    {
                        // Records that at least one coded line was passed; without one, the
                        // product goes to the top.
                        skippedNull = true;

                        int sortCodeCompare = String.Compare(product.sort_code__v, i_sort_code);

                        if (sortCodeCompare < 0)
                        {
                            // Example: for codes ["B", "D", uncoded "X"], inserting "C" returns 1,
                            // while "E" passes both codes, stops at "X" and returns 2.
                            return i;
                        }
                        if (sortCodeCompare == 0 && SObject.CompareByName(product, _availableLines[i].ContractProduct.Product) < 0)
                        {
                            return i;
                        }
                    }
                }
            }
            if (!skippedNull) 
                return 0;

            return i;
        }

        private void InitContractLines()
        {
            // Rebuilds the line list from the contract's contract_lines__vr children, skipping
            // deleted ones.
            _lines.Clear();
            HashSet<string> productIds = new HashSet<string>();
            foreach (SObject child in Contract.GetChild("contract_lines__vr"))
            {              
                if(!child.IsDeleted)
                {
                    MContractLine line = child as MContractLine;
                    ContractProduct cp;
                    if (!_products.TryGetValue(line.product__v, out cp))
                    {
                        // A line product missing from the dictionary is fetched and cached; if the
                        // repository has nothing, a placeholder named with
                        // MessageManager.StringNone and an empty parent product is used.
                        cp = RepoContractProducts.GetContractProduct(line.product__v);
                        if (cp == null)
                        {
                            cp = new ContractProduct { Product = new MProduct { id = line.product__v, name__v = MessageManager.StringNone } };
                            cp.Product.References["parent_product__vr"] = MProduct.ProductEmpty;
                        }

                        _products[line.product__v] = cp;
                    }

                    VMContractLine vmLine = new VMContractLine(this, line);
                    vmLine.PostInitInstance();

                    // The second and later lines for the same product are flagged as Cloned; the
                    // first one is not.
                    if (productIds.Contains(cp.Product.id))
                    {
                        vmLine.Cloned = true;
                    }

                    ContractLines.Add(vmLine);
                    productIds.Add(cp.Product.id);
                }
            }

            // sort lines
            if (ContractLines != null && ContractLines.Count > 0)
            {
                var tmp = new ObservableCollection<VMContractLine>();
                // Lines are sorted by product name, with lines lacking a product sorting as an
                // empty name; OrderBy keeps the original order for equal names.
                foreach (var line in ContractLines.OrderBy(x => x.Product == null ? "" : x.Product.name__v))
                {
                    tmp.Add(line);
                }

                // The sorted order is copied back by clearing and re-adding, so the observable
                // collection instance bound by views stays the same.
                ContractLines.Clear();
                foreach (var line in tmp)
                {
                    ContractLines.Add(line);
                }

            }
        }

        private void initDefaultFields()
        {
            // The selectable contract types are the active ones that have a layout.
            foreach (ObjectType objectTypeEntry in MetadataProvider.GetObjectTypes("contract__v", Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.ActiveOnly | Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.LayoutPresent))
            {
                _objectTypes.Add((MObjectType)objectTypeEntry);
            }

            if (VMState == eObjectState.Edit && _objectTypes.Count > 0)
            {
                MObjectType objectType = MetadataProvider.GetObjectTypeById(this.Model.object_type__v, "contract__v", Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.ActiveOnly | Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.LayoutPresent);
                // In edit mode the contract's current type is kept selectable: with no matching
                // type, MObjectType.None is put first; a type absent from the list is appended and
                // the list re-sorted by name.
                if (objectType.id.IsNothing())
                {
                    objectType = MObjectType.None;
                    _objectTypes.Insert(0, objectType);
                }
                else if (!_objectTypes.Contains(objectType))
                {
                    _objectTypes.Add(objectType);
                    _objectTypes.Sort(SObject.CompareByName);
                }
            }
        }
        #endregion

        #region Delete

        public override HashSet<string> ChildrenToExclude()
        {
            // Lines are excluded from the generic child handling on delete.
            return new HashSet<string>() { "contract_lines__vr" };
        }
        #endregion

        #region Validation

        public override bool RunOfflineValidationRules(bool usePageLayout = false)
        {
            // The result depends on RecordErrors, which collects the base errors plus every line's
            // errors checked against its page layout; the same error can appear more than once.
            base.RunOfflineValidationRules(usePageLayout);

            foreach (var cl in ContractLines)
            {
                cl.RunOfflineValidationRules(true);
                foreach (string error in cl.RecordErrors)
                {
                    RecordErrors.Add(error);
                }
            }

            return RecordErrors.Count <= 0;
        }

        public override bool Validate(bool usePageLayout = false, bool useCloneValidation = true)
        {
            // Product-bound contracts skip all validation, partner included, and are reported as
            // valid.
            if (Contract.product_bound__v)
            {
                return true;
            }

            bool ret = base.Validate(usePageLayout, useCloneValidation);
            if (CPVMForTabView != null)
                ret &= CPVMForTabView.Validate(usePageLayout, useCloneValidation);
            return ret;
        }        
        
        public override void CustomValidations()
        {
            base.CustomValidations();
            foreach (var cl in ContractLines)
            {
                cl.CustomValidations();
                foreach (string error in cl.RecordErrors)
                {
                    // Unlike the offline rules above, line errors are copied here only once each.
                    if(!RecordErrors.Contains(error))
                        RecordErrors.Add(error);
                }
            }
        }

        #endregion Validation

        #region Actions

        internal VMContractLine InsertLine(AgreementLine al)
        {
            var inventoryLine = CreateInventoryLine(al);
            // New lines go to the top of the list, which also updates the lines label through the
            // collection handler.
            this._lines.Insert(0, inventoryLine);
            if (ProductSearch != null)
                ProductSearch.AvailableLines.Remove(al); // remove it from the available list;
            return inventoryLine;
        }


        private VMContractLine CreateInventoryLine(AgreementLine al)
        {
            MContractLine line = SObjectBuilder.CreateNewInstance("contract_line__v") as MContractLine;
            // The template line is cloned and set up as a cloned object, so the new line is
            // separate from the template record.
            line = al.Line.Clone() as MContractLine;
            line.InitializeClonedObject();

            // Product id, identifier and reference are copied only when the template line's
            // product was found.
            if (al.ContractProduct != null)
            {
                line.product__v = al.ContractProduct.Product.id;
                line.product_identifier__v = al.ContractProduct.Product.product_identifier__v;
                line.References["product__vr"] = al.ContractProduct.Product;
            }
            
            line.References["contract__vr"] = Contract;
            // The contract line record type comes from the contract describe page; when it exists,
            // both the id and the reference are set.
            MObjectType recType = (DescrPageControl as DescribeContractPage).ContractLineRecType;
            if (recType!=null)
            {
                line.object_type__v = recType.id;
                line.References["object_type__v"] = recType;
            }


            // The template line's id is kept so the new line can be traced back to its template.
            var vmLine = new VMContractLine(this, line) {TemplateLineReferenceId = al.Line.id};
            vmLine.PostInitInstance();
            return vmLine;
        }

        #endregion

        #region VM Utils
        protected override void InitDataService()
        {
            base.InitDataService();

            // Every declared property of MContract is added by name to the selected fields, on top
            // of whatever the base class set.
            if (DataSvc.SelectFields == null)
                DataSvc.SelectFields = new HashSet<string>();

            foreach (var property in typeof(MContract).GetTypeInfo().DeclaredProperties)
            {
                DataSvc.SelectFields.Add(property.Name);
            }

            // The contract_lines__vr child manager, when present, also gets all contract_line__v
            // query fields.
            var lineManager = DataSvc.GetChild("contract_lines__vr");
            if (lineManager != null)
                lineManager.SelectFields.UnionWith(MetadataProvider.GetQueryFields("contract_line__v"));
        }
        
        internal override void InitializeClonedObject()
        {
            base.InitializeClonedObject();
            //for clones, it's now necessary to loop through the lines to initialize clone which sets the Id to null.  This is necessary to save new PUSH pieces
            foreach (SObject line in this.Model.GetChild("contract_lines__vr"))
            {
                line.InitializeClonedObject();
            }
        }

        internal bool IsLocked()
        {
            // The lock state comes from MContract.isLocked.
            return Contract.isLocked();
        }

        /// <summary>
        /// The contract page shows Save only while the contract can still change: not once it is
        /// locked (lock__v set, submitted or voided; see MContract.isLocked).
        /// </summary>
        public bool ShowSave => Contract == null || !IsLocked();

        public override RelayCommand Commandattachfromphotolibrary__v
        {
            get
            {
                // While the partner tab is shown, the partner view model's command is returned
                // instead.
                if (RelatedObjToDisplay == "contract_partner__v" && CPVMForTabView!=null)
                {
                    return CPVMForTabView.Commandattachfromphotolibrary__v;
                }

                // A new command is built on every read; a picked photo is added to both lists and
                // the list is then redrawn.
                return new RelayCommand(async () =>
                {
                    MAttachment attachment = await AttachmentPhotoHelpers.AddPhotoLibraryAttachment(this.Model);
                    if (attachment != null)
                    {
                        VMAttachment vmAttachment = new VMAttachment(attachment, this);
                        PhotoAttachments.Add(vmAttachment);
                        Attachments.Add(vmAttachment);
                    }

                    ForceAttachmentsRerendering();
                });
            }
        }

        /// <summary>
        /// Removes and re-adds every attachment in the same order, so each item raises remove and
        /// add notifications and bound views rebuild their items.
        /// </summary>
        private void ForceAttachmentsRerendering()
        {
            //force rerendering
            ObservableCollection<VMAttachment> newAttachments = new ObservableCollection<VMAttachment>();
            foreach (var attach in Attachments)
            {
                newAttachments.Add(attach);
            }

            foreach (var attach in newAttachments)
            {
                Attachments.Remove(attach);
            }

            foreach (var attach in newAttachments)
            {
                Attachments.Add(attach);
            }
        }

        public override RelayCommand Commandattachfromcamera__v
        {
            get
            {
                // Same delegation and list handling as the photo-library command, using the camera
                // capture instead.
                if (RelatedObjToDisplay == "contract_partner__v" && CPVMForTabView != null)
                {
                    return CPVMForTabView.Commandattachfromcamera__v;
                }

                return new RelayCommand(async () =>
                {
                    MAttachment attachment = await AttachmentPhotoHelpers.CapturePhotoAttachment(this.Model);
                    if (attachment != null)
                    {
                        VMAttachment vmAttachment = new VMAttachment(attachment, this);
                        PhotoAttachments.Add(vmAttachment);
                        Attachments.Add(vmAttachment);
                    }
                    ForceAttachmentsRerendering();
                });
            }
        }

        public override bool ShowAddAttachment()
        {
            // signed contracts do not allow adding attachments
            if ((this.Model as MContract).contract_status__v == "signed__v")
                return false;
            return base.ShowAddAttachment();
        }
        #endregion

        /// <summary>
        /// A template line offered for adding to the contract, paired with its product data when
        /// that product was found.
        /// </summary>
        public class AgreementLine :TortenexObservableObject, IRelatedListSelectable
        { 
            public MContractLine Line { get; set; }

            public ContractProduct ContractProduct { get; set; }
            
            private bool _isRLSelected;
            public bool IsRLSelected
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
                        RaisePropertyChanged("IsRLSelected");
                    }
                }
            }

            /// <summary>
            /// No per-item command is supplied for selection in the related list.
            /// </summary>
            public RelayCommand RLItemSelectedCommand => null;
        }
    }
}
