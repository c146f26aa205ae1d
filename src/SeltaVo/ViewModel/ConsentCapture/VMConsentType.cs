/*
 * Builds the view model for one consent type on a consent capture screen: the multichannel consent
 * records for its record type, the channel sources (one per email-like account or address field,
 * or a single blank source), and the consent fields taken from the consent type's edit layout. The
 * constructor does all of this in order: it filters the multichannel consent list, then runs
 * BuildSources, then BuildFieldItems. BuildFieldItems also sets the signature and double opt-in
 * layout flags that ShowDoubleOptInInsteadOfSignature reads. ReBuildFieldItems repeats the field
 * build with the sources' current subscribe changes taken into account. The commands passed in are
 * forwarded to every VMConsentSource, and Cleanup releases them and cleans each source.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Contact;
using SeltaVo.View.Controls.Email;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.CLM;
using SeltaVo.ViewModel.Email;

namespace SeltaVo.ViewModel.ConsentCapture;

public class VMConsentType : TortenexObservableObject
{
    /// <summary>
    /// Resolved once per instance from the service locator; every record type, field and layout
    /// lookup in this class goes through it.
    /// </summary>
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
    private MAccount _account;
    private ObservableCollection<MAddress> _addresses;
    private MConsentType _consentType;
    private List<MMultiChannelConsent> _mcConsent;
    private string _rectypeName;
    /// <summary>
    /// Stays empty when no multichannel consent record type shares the consent type's record type
    /// API name; the layout checks below then return false without querying.
    /// </summary>
    private string _mcConsentObjectTypeId = string.Empty;
    private RelayCommand<VMConsentSource> _editCommand;
    private RelayCommand<bool> _finishEditCommand;
    private RelayCommand _UpdateCountsCommand;
    private RelayCommand _CheckRequiredFieldCommand;
    private ObservableCollection<VMConsentSource> _sources = new();
    /// <summary>
    /// Non-null only when channel_source__v is empty, in which case it is also the single entry in
    /// _sources.
    /// </summary>
    private VMConsentSource _blankSource;
    private ObservableCollection<VMConsentFieldBase> _fields = new();
    private RelayCommand<object> _resendDoubleOptin;
    private bool _ShowSubcribeAll = true;
    private bool _SaveEditsAtSave;
    private bool _isSafeToQueue = false;
    private bool _signatureOnLayout;
    /// <summary>
    /// Null until DefaultState is first read; after that the computed value is cached for the life
    /// of the instance.
    /// </summary>
    private bool? _defaultState;
    /// <summary>
    /// Separate flag so that a null lookup result is cached as well and the lookup is not repeated.
    /// </summary>
    private bool _isApprovedEmailRecordTypeLoaded;
    private ObjectType _approvedEmailRecordType;
    private bool _isEmailConfirmationAllowed;
    private bool _DblOptinSigOnLayout;
    private bool _doubleOptInInsteadOfSignature;
    private RelayCommand _viewEmailCommand;
    private bool _AllowOptOutDisclaimer;
    
    public VMConsentType(MAccount Account, ObservableCollection<MAddress> addresses, MConsentType consentType,
        bool isEmailConfirmationAllowed, bool ShowSubscribeAll, bool SaveEditsAtSave, bool IsSafeToQueue,
        List<MMultiChannelConsent> mcConsent, RelayCommand<VMConsentSource> editCommand,
        RelayCommand<bool> finishEditCommand, RelayCommand UpdateCountsCommand,
        RelayCommand CheckRequiredFieldCommand,
        RelayCommand<object> ResendDoubleOptIn)
    {
        _account = Account;
        _addresses = addresses;
        _consentType = consentType;
        _isEmailConfirmationAllowed = isEmailConfirmationAllowed;
        _isSafeToQueue = IsSafeToQueue;
        _rectypeName = _metadataProvider.GetObjectTypeLabelById(_consentType.object_type__v, _consentType.SObjName);
        _editCommand = editCommand;
        _finishEditCommand = finishEditCommand;
        _UpdateCountsCommand = UpdateCountsCommand;
        _ShowSubcribeAll = ShowSubscribeAll;
        _SaveEditsAtSave = SaveEditsAtSave;
        _resendDoubleOptin = ResendDoubleOptIn;
        _CheckRequiredFieldCommand = CheckRequiredFieldCommand;
        // The multichannel consent record type is matched by the API name of the consent type's
        // record type, not by id, because the two objects have their own record type ids.
        var recType = _metadataProvider.GetObjectTypeById(consentType.object_type__v, "consent_type__v");
        if (recType != null)
        {
            var mcRecType = _metadataProvider.GetObjectTypeByApiName(recType.ApiName, "multichannel_consent__v");
            if (mcRecType != null)
            {
                _mcConsentObjectTypeId = mcRecType.id;
            }
            // IsApprovedEmailType can run here because _consentType is already assigned. Approved
            // email consent restricted to marketing keeps the whole incoming list; any other type
            // keeps only records of the matching multichannel record type.
            if (IsApprovedEmailType && _consentType.consent_restricted_to__v == "marketing__v")
            {
                // Use all MC on account
                _mcConsent = mcConsent;
            }
            else if (mcRecType != null)
            {
                _mcConsent = mcConsent.Where(x => x.object_type__v == mcRecType.id).ToList();
            }
        }

        // If the record type lookups fail, no filter branch runs; an empty list keeps the sources
        // from receiving null.
        if (_mcConsent == null)
        {
            _mcConsent = new List<MMultiChannelConsent>();
        }
        
        // Sources are built before fields because the field rebuild (ReBuildFieldItems) reads
        // ChannelSources; the initial build passes checkForOptIns false and does not consult them.
        BuildSources();
        BuildFieldItems(CheckRequiredFieldCommand);
    }

    public string AccountFormattedName => _account.FormattedName;

    public VMConsentSource BlankSource 
    { 
        get => _blankSource;
        set
        {
            if (_blankSource != value)
            {
                _blankSource = value;
                RaisePropertyChanged("BlankSource");
            }
        }
    }

    /// <summary>
    /// False when there is no blank source, which is the case whenever the channel sources come
    /// from channel_source__v.
    /// </summary>
    public bool CollapseSection => BlankSource is { CollapseSection: true };

    public MConsentType ConsentType => _consentType;

    public string ChannelTitle
    {
        get
        {
            // A non-empty channel label on the consent type wins; otherwise the record type label
            // looked up in the constructor is shown.
            return !string.IsNullOrEmpty(_consentType.channel_label__v) ? _consentType.channel_label__v : _rectypeName;
        }
    }

    public ObservableCollection<VMConsentSource> ChannelSources => _sources;

    public ObservableCollection<VMConsentFieldBase> Fields => _fields;

    public bool HasNewMC
    {
        get => ChannelSources.Any(x => x.HasChanges);
    }

    public bool HasNewOptInMC
    {
        get => ChannelSources.Any(x => x.HasSubscribeChanges);
    }

    public bool AllowOptOutDisclaimer
    {
        get => _AllowOptOutDisclaimer;
    }

    /// <summary>
    /// Only meaningful when the opt-out disclaimer is allowed, otherwise false. When allowed, the
    /// disclaimer is hidden until at least one source has subscribe changes; with two sources and
    /// neither changed, this returns true.
    /// </summary>
    public bool HideDisclaimer
    {
        get {
            if (!_AllowOptOutDisclaimer)
            {
                return false;
            }
            return !ChannelSources.Any(x => x.HasSubscribeChanges);
        }
    }

    public bool HasNewOptOutMC
    {
        // Unsubscribe changes only count when the opt-out disclaimer is allowed; otherwise this is
        // always false.
        get => _AllowOptOutDisclaimer ? ChannelSources.Any(x => x.HasUnsubscribeChanges) : false;
    }

    public bool SignatureOnLayout
    {
        get => _signatureOnLayout;
        set
        {
            if (_signatureOnLayout != value)
            {
                _signatureOnLayout = value;
                RaisePropertyChanged("SignatureOnLayout");
            }
        }
    }

    public bool SignatureDatetimeOnMCLayout
    {
        get
        {
            // Without a multichannel record type id there is no layout to check, so the field is
            // treated as absent.
            if (string.IsNullOrEmpty(_mcConsentObjectTypeId))
            {
                return false;
            }
            return _metadataProvider.IsFieldOnEditLayout("multichannel_consent__v", _mcConsentObjectTypeId, "signature_datetime__v");
        }
    }

    public bool SignatureDatetimeRequiredOnMCLayout
    {
        get
        {
            // The required check runs only after the field is confirmed to be on the layout, so it
            // never runs with an empty record type id.
            return SignatureDatetimeOnMCLayout && _metadataProvider.IsFieldRequiredOnLayout("multichannel_consent__v", _mcConsentObjectTypeId, "signature_datetime__v");
        }
    }

    public bool PaperConsentIdOnMCLayout
    {
        get
        {
            if (string.IsNullOrEmpty(_mcConsentObjectTypeId))
            {
                return false;
            }
            return _metadataProvider.IsFieldOnEditLayout("multichannel_consent__v", _mcConsentObjectTypeId, "signature_id__v");
        }
    }

    public bool PaperConsentIdRequiredOnMCLayout
    {
        get
        {
            return PaperConsentIdOnMCLayout && _metadataProvider.IsFieldRequiredOnLayout("multichannel_consent__v", _mcConsentObjectTypeId, "signature_id__v");
        }
    }

    public bool DefaultState
    {
        get
        {
            // Computed once. Approved email and CLM consent types default to true unless the
            // account is an explicit opt-in, which gives false; any other type is true only when
            // default_consent_type__v is implicit__v.
            if (_defaultState == null)
            {
                var approvedEmailRecordType = _metadataProvider.GetObjectTypeByApiName("approved_email__v", "consent_type__v");
                var clmRecordType = _metadataProvider.GetObjectTypeByApiName("clm__v", "consent_type__v");
                if (approvedEmailRecordType != null && _consentType.object_type__v == approvedEmailRecordType.id)
                {
                    _defaultState = EmailValidation.IsExplictOptin(_account, _consentType) ? false : true;
                }
                else if (clmRecordType != null && _consentType.object_type__v == clmRecordType.id)
                {
                    _defaultState = CLMConsentHelpers.IsExplicitOptin(_account) ? false : true;
                }
                else
                {
                    _defaultState = _consentType.default_consent_type__v == "implicit__v";
                }
            }
            return _defaultState.Value;
        }
    }

    public ObjectType ApprovedEmailRecordType
    {
        get
        {
            // Lookup happens on first access; the loaded flag, not a null check, decides whether
            // to query again.
            if (!_isApprovedEmailRecordTypeLoaded)
            {
                _approvedEmailRecordType = _metadataProvider.GetObjectTypeByApiName("approved_email__v", "consent_type__v");
                _isApprovedEmailRecordTypeLoaded = true;
            }
            return _approvedEmailRecordType;
        }
    }

    public bool IsApprovedEmailType
    {
        get
        {
            return ApprovedEmailRecordType != null && _consentType.object_type__v == ApprovedEmailRecordType.id;
        }
    }

    public bool ShowSubcribeAll
    {
        get => _ShowSubcribeAll;
        set
        {
            if (_ShowSubcribeAll != value)
            {
                _ShowSubcribeAll = value;
                RaisePropertyChanged("ShowSubcribeAll");
            }
        }
    }

    public bool ShowDoubleOptInInfo
    {
        get
        {
            // Requires both the double opt-in flag on the consent type and support for double
            // opt-in on this account and consent type.
            return _consentType.double_opt_in__v && VMConsentCapture.IsDoubleOptinSupported(_account, ConsentType);
        }
    }

    public string DoubleOptInHelp
    {
        get
        {
            return MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_CONSENTCAPTURE_DOUBLE_OPT_IN_HELP, 
                MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE,
                "Account must click link in confirmation email to verify consent");
        }
    }

    public bool SaveEditsAtSave => _SaveEditsAtSave;

    public bool ShowDoubleOptInInsteadOfSignature
    {
        get
        {
            // All five conditions must hold. SignatureOnLayout and DblOptinSigOnLayout are only
            // set by BuildFieldItems, so this stays false until fields are built. It then also
            // requires at least one valid channel source.
            if (!_isEmailConfirmationAllowed
                && ConsentType.double_opt_in_instead_of_signature__v
                && DblOptinSigOnLayout
                && SignatureOnLayout
                && ShowDoubleOptInInfo)
            {
                return ChannelSources.Any(x => x.IsValid);
            }
            return false;
        }
    }

    public bool DblOptinSigOnLayout
    {
        get => _DblOptinSigOnLayout;
        set
        {
            if (_DblOptinSigOnLayout != value)
            {
                _DblOptinSigOnLayout = value;
                RaisePropertyChanged("DblOptinSigOnLayout");
            }
        }
    }

    public bool DoubleOptInInsteadOfSignature
    {
        get => _doubleOptInInsteadOfSignature;
        set
        {
            if (_doubleOptInInsteadOfSignature != value)
            {
                _doubleOptInInsteadOfSignature = value;
                RaisePropertyChanged("DoubleOptInInsteadOfSignature");
            }
        }
    }

    public string DoubleOptInInsteadOfSignatureTitle
    {
        get
        {
            return MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_CONSENTCAPTURE_DOUBLE_OPT_IN_INSTEAD_OF_SIGNATURE_TOGGLE_TITLE,
                MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE,
                "Use email to capture consent.");
        }
    }

    public string DoubleOptInInsteadOfSignatureSubTitle
    {
        get
        {
            return MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_CONSENTCAPTURE_DOUBLE_OPT_IN_INSTEAD_OF_SIGNATURE_TOGGLE_SUBTITLE,
                MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE,
                "Signature not required.");
        }
    }

    public RelayCommand ViewEmailCommand
    {
        // Created lazily on first access and reused afterwards.
        get => _viewEmailCommand ?? (_viewEmailCommand = new(ViewEmailPopup));
    }

    public void RaisePropertyChanges()
    {
        RaisePropertyChanged("CollapseSection");
    }

    public void ViewEmailPopup()
    {
        // Opens the double opt-in details held by the blank source.
        ApprovedEmailUtils.ViewEmailPopup(BlankSource.VMDoubleOptInDetails);
    }

    /// <summary>
    /// These properties are computed from the sources and raise no notifications of their own, so
    /// callers invoke this after a source changes to refresh bound views.
    /// </summary>
    public void CheckSourcesForChanges()
    {
        RaisePropertyChanged("HasNewMC");
        RaisePropertyChanged("HasNewOptOutMC");
        RaisePropertyChanged("AllowOptOutDisclaimer");
        RaisePropertyChanged("HideDisclaimer");
    }

    public void UpdateDoubleOptinSignOptions()
    {
        // ShowDoubleOptInInsteadOfSignature depends on source validity, so the view must be told
        // to re-read it when sources change.
        RaisePropertyChanged("ShowDoubleOptInInsteadOfSignature");
    }

    /// <summary>
    /// Works out the consent lines for the product preference, then creates either one blank source
    /// or one source per usable account or address field, giving each one the same line list and
    /// multichannel consent list.
    /// </summary>
    private void BuildSources()
    {
        List<MConsentLine> viewLines;
        // Stored consent lines are read from the child collection keyed by consent_type__vr; a
        // missing key gives an empty list.
        if (_consentType.Children.ContainsKey("consent_type__vr"))
        {
            viewLines = _consentType.Children["consent_type__vr"].Cast<MConsentLine>().ToList();
        }
        else
        {
            viewLines = new List<MConsentLine>();
        }

        var productPreference = _consentType.product_preference__v;
        // An empty preference is treated as my_setup__v. A preference matching none of the cases
        // below leaves allLines empty.
        if (string.IsNullOrEmpty(productPreference))
        {
            productPreference = "my_setup__v";
        }

        var allLines = new List<MConsentLine>();
        switch (productPreference)
        {
            case "all_products__v":
            case "my_setup__v":
            {
                // Both preferences build new unsaved lines (empty id) from the product search;
                // they differ only in the second argument passed to SearchProductData. Each
                // product entry yields one line, carrying its product, detail group and the
                // product line record type, which is null when none is defined.
                var showAllProducts = productPreference == "all_products__v";
                var productList = new SearchProductData(false, showAllProducts).GetAllProducts();
                var productType = _metadataProvider.GetObjectTypeByApiName("product__v", "consent_line__v");
                var productRecType = productType?.id ?? null;
                foreach (var product in productList)
                {
                    var consentLine = new MConsentLine
                    {
                        id = string.Empty,
                        product__v = product.Product.id,
                        detail_group__v = product.GroupId,
                        object_type__v = productRecType
                    };
                    allLines.Add(consentLine);
                }
                break;
            }
            case "all_content_types__v":
            {
                var productType =
                    _metadataProvider.GetObjectTypeByApiName("content_type__v", "consent_line__v");
                var productRecType = productType?.id ?? null;
                // The filter 1 = 1 selects every content type; a null result leaves allLines
                // empty.
                var contentTypes =
                    DataServiceUtils.GetObjectsByQuery("content_type__v", "1 = 1")?.Cast<MContentType>();
                if (contentTypes != null)
                {
                    foreach (var contentTypeItem in contentTypes)
                    {
                        var consentLine = new MConsentLine
                        {
                            id = string.Empty,
                            content_type__v = contentTypeItem.id,
                            object_type__v = productRecType
                        };
                        allLines.Add(consentLine);
                    }
                }

                break;
            }
            case "all_lines__v":
                // The stored lines are used as they are; allLines becomes the same list instance
                // as viewLines.
                allLines = viewLines;
                break;
            // Keeps only stored product lines that the product search also returns. A line without
            // a detail group matches only a search entry without a group. For example, a line for
            // product P with no group is dropped if the search returns only P in group G1. Lines
            // of any other record type are dropped.
            case "restrictive_my_setup__v":
            {
                var productList = new SearchProductData(false, false).GetAllProducts();
                foreach (var line in viewLines)
                {
                    var recType = _metadataProvider.GetObjectTypeById(line.object_type__v, "consent_line__v");
                    if (recType?.ApiName == "product__v")
                    {
                        if (string.IsNullOrEmpty(line.detail_group__v))
                        {
                            if (productList.Any(x => x.Product.id == line.product__v && string.IsNullOrEmpty(x.GroupId)))
                            {
                                allLines.Add(line);
                            }
                        }
                        else if (productList.Any(x => x.Product.id == line.product__v && x.GroupId == line.detail_group__v))
                        {
                            allLines.Add(line);
                        }
                    }
                }

                break;
            }
        }
        
        // Cleared so that a rebuild does not append to earlier sources.
        ChannelSources.Clear();
        // With no channel source configured, a single blank source is created for the account and
        // the method returns early.
        if (string.IsNullOrEmpty(_consentType.channel_source__v))
        {
            var blankSource = new VMConsentSource(_account.id, this, ShowSubcribeAll, _SaveEditsAtSave, _isSafeToQueue, _mcConsent, allLines, _editCommand, _finishEditCommand, _UpdateCountsCommand, _resendDoubleOptin);
            BlankSource = blankSource;
            ChannelSources.Add(blankSource);
            return;
        }

        // Entries are separated by ";;" and each must have the form object.field, such as
        // account__v.<field>. An entry is skipped if it does not split into exactly two parts,
        // names an object other than account__v or address__v, names an unknown field, or names a
        // field that has a controlling field.
        foreach (var sourceStr in _consentType.channel_source__v.Split(new[] { ";;" },
                     StringSplitOptions.RemoveEmptyEntries))
        {
            var sources = sourceStr.Split('.');
            if (sources.Length != 2)
            {
                continue;
            }

            var obName = sources[0];
            var fldName = sources[1];
            if (obName != "account__v" && obName != "address__v")
            {
                continue;
            }

            var fld = _metadataProvider.GetObjectField(fldName, obName, true);
            if (fld == null || !string.IsNullOrEmpty(fld.ControllingField))
            {
                continue;
            }

            // Email and string fields are accepted. A field of any other type is accepted only if
            // it is a formula or rollup field.
            switch (fld.Type)
            {
                case FieldType.Email:
                case FieldType.String:
                    break;
                default:
                {
                    if (!fld.FormulaField && !fld.Rollup)
                    {
                        continue;
                    }

                    break;
                }
            }

            // An account entry yields one source. An address entry yields one source per address,
            // so with three addresses one entry adds three sources, and with no addresses it adds
            // none.
            if (obName == "account__v")
            {
                var vmSource = new VMConsentSource(_account.id, this, _account, fldName, ShowSubcribeAll, _SaveEditsAtSave, _isSafeToQueue, _mcConsent, allLines, _editCommand, _finishEditCommand, _UpdateCountsCommand, _resendDoubleOptin);
                _sources.Add(vmSource);
            }
            else
            {
                foreach (var address in _addresses)
                {
                    var vmSource = new VMConsentSource(_account.id, this, address, fldName, ShowSubcribeAll, _SaveEditsAtSave, _isSafeToQueue, _mcConsent, allLines, _editCommand, _finishEditCommand, _UpdateCountsCommand, _resendDoubleOptin);
                    _sources.Add(vmSource);
                }
            }
        }

        // When sources come from channel_source__v there is no blank source. If every entry was
        // skipped, no source is created and BlankSource stays null.
        if (ChannelSources.Count > 0)
        {
            BlankSource = null;
        }
    }

    /// <summary>
    /// Drops the references to shared objects and commands, then cleans up each source before
    /// emptying the collection. Properties that read the consent type or account cannot be
    /// evaluated afterwards.
    /// </summary>
    public override void Cleanup()
    {
        _editCommand = null;
        _finishEditCommand = null;
        _account = null;
        _addresses = null;
        _consentType = null;
        _mcConsent = null;
        _consentType = null;
        _resendDoubleOptin = null;

        foreach (var s in _sources)
        {
            s.Cleanup();
        }
        _sources.Clear();
    }

    /// <summary>
    /// Passes checkForOptIns true, so the disclaimer and activity fields reflect the subscribe
    /// changes currently made in the sources.
    /// </summary>
    public void ReBuildFieldItems()
    {
        BuildFieldItems(_CheckRequiredFieldCommand, true);
    }

    /// <summary>
    /// Logs any exception and returns null. For layout-driven consent fields a null value means the
    /// field is skipped.
    /// </summary>
    private async Task<string?> GetAttachmentFieldValue(string objectName, string objectId, string fieldName, string fileHandle)
    {
        try
        {
            return await ServiceLocator.Current.GetInstance<IAttachmentFieldService>()
                .GetAttachmentFieldString(objectName, objectId, fieldName, fileHandle);
        }
        catch (Exception ex)
        {
            Logger.WriteException($"GetAttachmentFieldValue failed. Object: {objectName} Id: {objectId} Field: {fieldName}", ex);
        }
        return null;
    }

    private void BuildFieldItems(RelayCommand command, bool checkForOptIns = false)
    {
        // Null when no edit layout exists for the record type; no fields are added then, but the
        // opt-out flag is still reset and CheckForActivity still runs.
        var descPage =
            DescribePageBuilder.CreatePageConfig("consent_type__v", _consentType.object_type__v, eObjectState.Edit);

        // Removes items from the existing collection one at a time, so views bound to Fields see
        // the removals and the instance stays the same.
        while (Fields.Count > 0)
        {
            Fields.RemoveAt(0);
        }
        // The opt-out disclaimer is allowed only when all of these hold: the disclaimer field
        // exists on the consent type, an editable counterpart exists on multichannel consent, the
        // opt_out_consent_line__v control exists, the disclaimer text is not blank, the disclaimer
        // field is on the layout, and the opt-out consent line table is on the layout.
        _AllowOptOutDisclaimer = false;
        var neededFields = true;
        neededFields &= _metadataProvider.GetObjectField("opt_out_disclaimer_text__v", "consent_type__v", true) != null;
        var optOutDisableField = _metadataProvider.GetObjectField("opt_out_disclaimer_text__v", "multichannel_consent__v", true);
        neededFields &= optOutDisableField != null && optOutDisableField.Editable;
        neededFields &= _metadataProvider.GetObjectControl("opt_out_consent_line__v", "consent_type__v") != null;

        var hasActivityFieldInMC = false;
        var allowOptoutDisclaimerFields = false;
        var hasOptOutConsentLineOnLayout = false;
        if (descPage != null)
        {
            // Looks for a data table in any detail section that references
            // opt_out_consent_line__v.
            hasOptOutConsentLineOnLayout = descPage.VSections.Select(vsection => vsection.DescrSection).OfType<DescribeLayoutDetailSection>().Any(sect => sect.Items.Any(item => item.Type == LayoutComponentType.DataTable && item.Reference == "opt_out_consent_line__v"));
            foreach (var vsection in descPage.VSections)
            {
                foreach (var barebone in vsection.PageFields)
                {
                    var fldName = barebone.GetFieldName();
                    switch (fldName)
                    {
                        case "opt_out_disclaimer_text__v":
                            allowOptoutDisclaimerFields = true;
                            break;
                        // The activity checkbox is allowed only if the default consent text file
                        // has a value and multichannel consent has the same field without the
                        // prefix, here default_consent_text_file__v.
                        case "zvod_consent_default_consent_text_file__v":
                            var defaultFileValue = _consentType.GetValue(fldName);
                            if (defaultFileValue != null && !string.IsNullOrEmpty(defaultFileValue.ToString()))
                            {
                                var mcFld = fldName.Substring("zvod_consent_".Length);
                                var exists = _metadataProvider.GetObjectField(mcFld, "multichannel_consent__v", false) != null;
                                if (exists)
                                {
                                    hasActivityFieldInMC = true;
                                }
                            }
                            break;
                    }
                }
            }
        }

        if (neededFields && !string.IsNullOrWhiteSpace(_consentType.opt_out_disclaimer_text__v)
                         && allowOptoutDisclaimerFields && hasOptOutConsentLineOnLayout)
        {
            _AllowOptOutDisclaimer = true;
        }

        bool addDisclaimerFields = true;
        bool showActivityCheckbox = true;

        // Relies on _AllowOptOutDisclaimer being recomputed above. A hidden disclaimer suppresses
        // the disclaimer, consent text and activity fields. Otherwise, if no source has subscribe
        // changes, only the activity checkbox is suppressed.
        if (checkForOptIns)
        {
            if (HideDisclaimer)
            {
                addDisclaimerFields = false;
                showActivityCheckbox = false;
            }
            else if (!ChannelSources.Any(x => x.HasSubscribeChanges))
            {
                showActivityCheckbox = false;
            }
        }

        if (descPage != null)
        {
            foreach (var vsection in descPage?.VSections)
            {
                if (vsection.DescrSection is not DescribeLayoutDetailSection section)
                {
                    continue;
                }

                foreach (var item in section.Items)
                {
                    // Field items are matched to the page field of the same name; field items with
                    // no match are skipped.
                    DescribeBaseConfig descBase = item.Type == LayoutComponentType.Field
                        ? vsection.PageFields.FirstOrDefault(f => f.GetFieldName() == item.Field)
                        : null;

                    if (item.Type == LayoutComponentType.Field && descBase == null)
                    {
                        continue;
                    }

                    string fldName;
                    switch (item.Type)
                    {
                        case LayoutComponentType.DataTable:
                            fldName = item.Reference;
                            break;
                        default:
                            fldName = descBase.GetFieldName();
                            break;
                    }

                    // The signature and double opt-in toggle items produce no field; they only set
                    // layout flags, which this method sets to true and never back to false.
                    if (fldName == "signature_capture__v")
                    {
                        SignatureOnLayout = true;
                        continue;
                    }

                    if (fldName == "double_opt_in_instead_of_signature__v")
                    {
                        DblOptinSigOnLayout = true;
                        continue;
                    }

                    // Only disclaimer, consent line, opt-out and zvod_consent_ prefixed items
                    // become fields; every other layout item is ignored.
                    if (fldName != "disclaimer_text_file__v"
                        && !fldName.StartsWith("zvod_consent_")
                        && fldName != "consent_line__v"
                        && fldName != "opt_out_consent_line__v"
                        && fldName != "opt_out_disclaimer_text__v")
                    {
                        continue;
                    }

                    VMConsentFieldBase vmField = null;

                    switch (fldName)
                    {
                        case "disclaimer_text_file__v":
                            // Needs a stored file handle and disclaimers enabled; the attachment
                            // text is fetched synchronously before the field is created.
                            if (string.IsNullOrEmpty(_consentType.disclaimer_text_file__v))
                            {
                                break;
                            }

                            if (!addDisclaimerFields)
                            {
                                break;
                            }
                            
                            vmField = new VMDisclaimerField(AsyncHelpers.RunSync(async () => await GetAttachmentFieldValue("consent_type__v", _consentType.id, "disclaimer_text_file__v", _consentType.disclaimer_text_file__v)), this);
                            break;
                        case "consent_line__v":
                            vmField = new VMConsentLinesPlaceHolder(this);
                            break;
                        case "opt_out_consent_line__v":
                            // Both opt-out items appear only when every opt-out disclaimer
                            // condition above was met.
                            if (!_AllowOptOutDisclaimer)
                            {
                                break;
                            }

                            vmField = new VMConsentLinesOptOutPlaceHolder(this);
                            break;
                        case "opt_out_disclaimer_text__v":
                            if (!_AllowOptOutDisclaimer)
                            {
                                break;
                            }

                            vmField = new VMOptOutDisclaimerField(_consentType.opt_out_disclaimer_text__v, this);
                            break;
                        default:
                        {
                            // Attachment fields are resolved to their text through the attachment
                            // service; other fields use their raw value. The field is skipped when
                            // the value is empty, when the name is no longer than the prefix, or
                            // when multichannel consent has no field whose name matches it without
                            // the prefix.
                            var isAttachment = descBase is DescribeFieldConfig && (descBase as DescribeFieldConfig).DefnField.IsAttachment;
                            var fieldValue = _consentType.GetValue(fldName);
                            var value = isAttachment ? AsyncHelpers.RunSync(async () => await GetAttachmentFieldValue("consent_type__v", _consentType.id, fldName, fieldValue?.ToString())) : fieldValue;
                            if (value == null || string.IsNullOrEmpty(value.ToString()) ||
                                fldName.Length < "zvod_consent_".Length + 1)
                            {
                                break;
                            }

                            var exists = _metadataProvider.GetObjectField(
                                             fldName.Substring("zvod_consent_".Length),
                                             "multichannel_consent__v", false) !=
                                         null;
                            if (!exists)
                            {
                                break;
                            }
                    
                            // The activity checkbox needs the default consent text file to be
                            // present on both objects and must not be suppressed by the opt-in
                            // check.
                            if (fldName == "zvod_consent_activity_tracking__v")
                            {
                                if (!hasActivityFieldInMC || !showActivityCheckbox)
                                {
                                    break;
                                }

                                vmField = new VMConsentActivityFieldCheckBox(this, value.ToString(),
                                    descBase.Required, fldName, command, null);
                                break;
                            }

                            Action cb = null;

                            // All remaining zvod_consent_ checkboxes are dropped when disclaimers
                            // are suppressed.
                            if (!addDisclaimerFields)
                            {
                                break;
                            }
                            
                            var isRequired = descBase.Required;
                            // The default consent text checkbox takes its required flag from the
                            // consent type instead of the layout, and toggling it calls
                            // CheckForActivity to update the activity checkbox.
                            if (fldName == "zvod_consent_default_consent_text_file__v")
                            {
                                cb = CheckForActivity;
                                isRequired = _consentType.consent_text_required__v;
                            }

                            vmField = new VMConsentFieldCheckbox(value.ToString(),
                                isRequired, fldName, command, cb);
                            break;
                        }
                    }

                    if (vmField != null)
                    {
                        Fields.Add(vmField);
                    }
                }
            }
        }

        // Synchronises the activity checkbox with the consent text checkbox after a build.
        CheckForActivity();
    }

    /// <summary>
    /// The activity checkbox is enabled only while the default consent text checkbox is checked,
    /// and unchecking the text clears it. If either checkbox is not in Fields, nothing changes.
    /// </summary>
    private void CheckForActivity()
    {
        var usefulTerms = Fields.FirstOrDefault(x => x is VMConsentFieldCheckbox check && check.FieldName == "zvod_consent_default_consent_text_file__v") as VMConsentFieldCheckbox;
        var activity = Fields.FirstOrDefault(x => x is VMConsentFieldCheckbox check && check.FieldName == "zvod_consent_activity_tracking__v") as VMConsentFieldCheckbox;
        if (usefulTerms == null || activity == null)
        {
            return;
        }
            
        activity.IsEnabled = usefulTerms.IsChecked;
        if (!usefulTerms.IsChecked)
        {
            activity.IsChecked = false;
        }
    }
}
