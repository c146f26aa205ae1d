/*
 * Drives an email opt-in consent form for one account and saves the result as a new
 * multichannel_consent__v record. The constructor decides whether language-specific consent and
 * disclaimer text is available, picks a default language, and reads the consent layout to learn
 * whether a paper consent ID field and a signature field are shown and required. Those four layout
 * flags pick one of six option cases, and CanSaveEnabled and ValidateInputs use that case to
 * decide what the user must supply. Setters for the selected language, email, paper ID, signature
 * and checkbox raise CanSaveEnabled so the save button refreshes. SaveOptInData writes only fields
 * the user can access, then may trigger a sync.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Observer;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.ViewModel.Email;

public class VMOptInSignature : VMBase
{
    /// <summary>
    /// Created only when multiple languages are supported, so every use of it sits behind a check
    /// of _multiLanguagesSuppoprted.
    /// </summary>
    private LanguagesDisclaimers _languageDisclaimer;
    /// <summary>
    /// One flyout is reused for every disclaimer click; only its content is replaced each time.
    /// </summary>
    private Flyout _disclaimerFlyout;
    /// <summary>
    /// Controls whether SaveOptInData triggers an automatic send after saving; it defaults to true
    /// unless the caller passes false.
    /// </summary>
    private bool _isSafeToQueue;
    /// <summary>
    /// Gates the bounce and spam-complaint check in ValidateInputs; that check runs only while this
    /// is true.
    /// </summary>
    private bool _emailBounceCheckSupported;
    private bool _multiLanguagesSuppoprted;
    private MAccount? _acct;
    private EmailInfo _initialEmail;
    /// <summary>
    /// Lazily filled cache for Languages; it stays null until the getter first runs with multiple
    /// languages supported.
    /// </summary>
    private List<SignaturePageLanguage> _languages;
    private SignaturePageLanguage? _SelectedLanguage;
    private string? _paperConsentIdData;
    private bool _hasSignatureData;
    private EmailInfo? _selectedEmail;
    private bool _consentCheckboxChecked;

    /// <summary>
    /// Leaves the account null, so Account is null, PopulateEmailAddresses returns an empty list
    /// and SaveOptInData does nothing.
    /// </summary>
    public VMOptInSignature()
    {
        _disclaimerFlyout = new Flyout
        {
            AreOpenCloseAnimationsEnabled = false
        };
        _isSafeToQueue = true;
    }

    public VMOptInSignature(
        MAccount account,
        bool showSuccessInfobar,
        EmailInfo? selectedEmail = null,
        bool IsSafeToQueue = true,
        ActionWithParameters? closeAction = null)
    {
        _disclaimerFlyout = new Flyout
        {
            AreOpenCloseAnimationsEnabled = false
        };
        // The true default is overwritten two lines below by the caller's IsSafeToQueue argument.
        _isSafeToQueue = true;
        _acct = account;
        _initialEmail = selectedEmail;
        _isSafeToQueue = IsSafeToQueue;
        ShowSuccessInfoBar = showSuccessInfobar;
        CustomCloseAction = closeAction;
        // Language-specific text needs both the signature page metadata and at least one active
        // approved-email consent page; if either is missing, the text comes from the settings
        // instead.
        _multiLanguagesSuppoprted = this.IsMultipleLanguagesSupported() && this.HasQualifiedSignaturePages(SignaturePageTypes.approved_email_consent__v);
        if (_multiLanguagesSuppoprted)
        {
            _languageDisclaimer = new LanguagesDisclaimers(_acct!.id, SignaturePageTypes.approved_email_consent__v, true);
            // Reading Languages here loads and caches the language list. The default selection is
            // the language whose code matches the disclaimer's default language, or null when none
            // matches.
            if (Languages?.Count > 0)
                this.SelectedLanguage = Enumerable.FirstOrDefault(Languages, x => x.LanguageCode == _languageDisclaimer.GetDefaultDisclaimerLanguage());
        }
        // Runs last so the layout flags are set before any binding reads CanSaveEnabled or the
        // required indicators.
        this.PreparePropertiesFromLayout();
    }

    public MAccount? Account => _acct;

    public bool ShowSuccessInfoBar { get; private set; }

    public ActionWithParameters? CustomCloseAction { get; set; }

    public EmailInfo? InitialEmail => _initialEmail;

    public string? ManageEmailLabel => ApprovedEmailUtils.ManageEmailAddressesText;

    public string? SignatureLanguageMessage => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_LANGUAGE_FILTER, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Language");

    public string? ConsentChangesSavedMessage => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_CONSENT_CHANGES_SAVED_MESSAGE, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Your consent preferences have been saved.");

    public string? SaveMessage => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON, "Save");

    public string? CancelMessage => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");

    public string? OptInPageTitle => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_EMAIL_OPT_PAGE_TITLE, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Email Opt In");

    public string? MoreLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_MORE, MessageCatalogConstants.MSG_CAT_COMMON, "more");

    public string OptInAcctName => this._acct != null ? _acct.formatted_name__v : string.Empty;

    /// <summary>
    /// Returns a new empty list on every read when languages are unsupported; otherwise it loads
    /// the list once and returns the same cached list after that.
    /// </summary>
    public List<SignaturePageLanguage> Languages
    {
        get
        {
            if (!_multiLanguagesSuppoprted) return new List<SignaturePageLanguage>();
            if (this._languages == null)
                this._languages = this._languageDisclaimer.GetLanguages();
            return this._languages;
        }
    }

    public SignaturePageLanguage? SelectedLanguage
    {
        get => this._SelectedLanguage;
        // DisclaimerText, ConsentText and CanSaveEnabled all depend on the selected language, so
        // they are raised together whenever it changes.
        set
        {
            if (this._SelectedLanguage == value)
                return;
            this._SelectedLanguage = value;
            this.RaisePropertyChanged("SelectedLanguage");
            this.RaisePropertyChanged("DisclaimerText");
            this.RaisePropertyChanged("ConsentText");
            this.RaisePropertyChanged("CanSaveEnabled");
        }
    }

    /// <summary>
    /// The language picker is shown only when there is more than one language to choose from; with
    /// exactly one, it stays hidden.
    /// </summary>
    public bool LanguageIconVisibility
    {
        get
        {
            if (!_multiLanguagesSuppoprted) return false;
            return this.MetadataProvider.GetDescribeObjectResult("signature_page__v", null) != null && this.Languages?.Count > 1;
        }
    }

    public string PaperConsentIdLabel { get; set; }

    public bool HasPaperIdOnLayout { get; private set; }

    public bool PaperIdRequired { get; set; }

    public string? PaperConsentIdData
    {
        get => _paperConsentIdData;
        set
        {
            if (value == _paperConsentIdData)
                return;
            _paperConsentIdData = value;
            this.RaisePropertyChanged("PaperConsentIdData");
            this.RaisePropertyChanged("CanSaveEnabled");
        }
    }

    public bool ConsentBoxRequiredIndicator { get; private set; }

    public bool SignatureBoxRequiredIndicator { get; private set; }

    public string SignatureLabel { get; private set; }

    public bool HasSignatureOnLayout { get; private set; }

    public bool SignatureRequired { get; private set; }

    public bool HasSignatureData
    {
        get => _hasSignatureData;
        set
        {
            if (value == _hasSignatureData)
                return;
            _hasSignatureData = value;
            this.RaisePropertyChanged("HasSignatureData");
            this.RaisePropertyChanged("CanSaveEnabled");
        }
    }

    public EmailInfo? SelectedEmail
    {
        get => _selectedEmail;
        set
        {
            if (value == _selectedEmail)
                return;
            _selectedEmail = value;
            this.RaisePropertyChanged("CanSaveEnabled");
        }
    }

    /// <summary>
    /// Unlike the other setters, this raises CanSaveEnabled even when the value has not changed.
    /// </summary>
    public bool ConsentCheckboxChecked
    {
        get => _consentCheckboxChecked;
        set
        {
            _consentCheckboxChecked = value;
            this.RaisePropertyChanged("CanSaveEnabled");
        }
    }

    /// <summary>
    /// Falls back to 0 when the signature_id__v field definition cannot be found.
    /// </summary>
    public int PaperConsentMaxLength
    {
        get
        {
            Field? fieldDefn = this.MetadataProvider.GetFieldDefn("multichannel_consent__v", "signature_id__v");
            return fieldDefn == null ? 0 : fieldDefn.MaxLength;
        }
    }

    /// <summary>
    /// Uses the settings text when languages are unsupported or the signature page is inactive.
    /// Otherwise it uses the consent text for the selected language's disclaimer country and
    /// language code, and returns an empty string when there are no languages, nothing is selected,
    /// or the lookup returns null.
    /// </summary>
    public string ConsentText
    {
        get
        {
            if (!_multiLanguagesSuppoprted || !LanguagesDisclaimers.IsSignaturePageActive())
                return TortenexSettings.GetTextWithDefault("approved_email_consent_text__v", string.Empty, "approved_email_settings__v");
            if (Languages == null || Languages.Count == 0)
                return string.Empty;
            return _SelectedLanguage != null
                ? _languageDisclaimer.GetConsentByCountryAndLanguage(this._SelectedLanguage.DisclaimerCountryCode, this._SelectedLanguage.LanguageCode) ?? string.Empty
                : string.Empty;
        }
    }

    /// <summary>
    /// Each option case requires a valid email and the consent check. Option 4 also needs a paper
    /// ID, and option 6 needs either a paper ID or a signature. Any layout combination that matches
    /// no option returns false. For example, with no signature field and no paper ID field on the
    /// layout, or with no layout found at all so every flag stays false, saving is never enabled.
    /// </summary>
    public bool CanSaveEnabled
    {
        get
        {
            if (!this.ValidateSelectedEmail())
                return false;
            // Options 1, 2, 3 and 5 give the same result here. In option 1 the signature
            // requirement is not checked by this property; ValidateInputs checks it later.
            if (IsOption1())
                return IsConsentTextWithChecked();
            if (IsOption2())
                return IsConsentTextWithChecked();
            if (IsOption3())
                return IsConsentTextWithChecked();
            if (IsOption4())
                return this.IsConsentTextWithChecked() && this.PaperConsentIdData.IsSomething();
            if (this.IsOption5())
                return this.IsConsentTextWithChecked();
            if (this.IsOption6())
            {
                return IsConsentTextWithChecked() && (PaperConsentIdData.IsSomething() || HasSignatureData);
            }
            return false;
        }
    }

    /// <summary>
    /// Follows the same fallback order as ConsentText, but it looks up the disclaimer by language
    /// code only.
    /// </summary>
    public string DisclaimerText
    {
        get
        {
            if (!_multiLanguagesSuppoprted || !LanguagesDisclaimers.IsSignaturePageActive())
                return TortenexSettings.GetTextWithDefault("approved_email_disclaimer_text__v", string.Empty, "approved_email_settings__v");
            if (Languages == null || Languages.Count == 0)
                return string.Empty;
            return _SelectedLanguage != null
                ? _languageDisclaimer.GetDisclaimerByLanguage(this._SelectedLanguage.LanguageCode)
                : string.Empty;
        }
    }

    /// <summary>
    /// A new command object is built on every read of this property.
    /// </summary>
    public RelayCommand<HyperlinkButton> CommandShowDisclaimer => new RelayCommand<HyperlinkButton>(new Action<HyperlinkButton>(ShowDisclaimer));

    /// <summary>
    /// The text is read when the link is clicked, so the flyout always shows the disclaimer for the
    /// language selected at that moment.
    /// </summary>
    private void ShowDisclaimer(HyperlinkButton button)
    {
        TextBlock textBlock1 = new TextBlock();
        textBlock1.Text = this.DisclaimerText;
        TextBlock textBlock2 = textBlock1;
        textBlock2.Style = (Style)Application.Current.Resources["FlyoutSubText"];
        this._disclaimerFlyout.FlyoutPresenterStyle = (Style)Application.Current.Resources["FlyoutPresenterStyle1"];
        this._disclaimerFlyout.Content = textBlock2;
        this._disclaimerFlyout.ShowAt(button);
    }

    /// <summary>
    /// Only signature_id__v and signature_datetime__v are examined, and each is recorded only if
    /// the user has field-level access to it. The signature counts as present only when both
    /// signature_datetime__v and signature__v are accessible, the same test SaveOptInData uses
    /// before writing them.
    /// </summary>
    private void PreparePropertiesFromLayout()
    {
        DescribeLayout describeLayout = MetadataProvider.GetDescribeLayout("multichannel_consent__v", MetadataProvider.GetObjectTypeIdByApi("approved_email__v", "multichannel_consent__v"));
        // With no layout, all four layout flags stay false and both required indicators keep their
        // default of false.
        if (describeLayout == null)
            return;
        var fieldsOfInterest = new HashSet<string>(new List<string>()
        {
            "signature_id__v",
            "signature_datetime__v"
        });
        foreach (var layoutItem in describeLayout.DetailSections.SelectMany(s => s.Items).Where(i => i.Type == LayoutComponentType.Field && fieldsOfInterest.Contains(i.Field)))
        {
            switch (layoutItem.Field)
            {
                case "signature_id__v":
                    if (!MetadataProvider.CheckFLS("multichannel_consent__v", "signature_id__v"))
                        continue;
                    this.PaperConsentIdLabel = MetadataProvider.GetObjectFieldLabel(layoutItem.Field, "multichannel_consent__v", "");
                    this.PaperIdRequired = layoutItem.Required;
                    this.HasPaperIdOnLayout = true;
                    continue;
                case "signature_datetime__v":
                    if (MetadataProvider.CheckFLS("multichannel_consent__v", "signature_datetime__v") && MetadataProvider.CheckFLS("multichannel_consent__v", "signature__v"))
                    {
                        this.SignatureLabel = MetadataProvider.GetObjectFieldLabel(layoutItem.Field, "multichannel_consent__v", "");
                        this.SignatureRequired = layoutItem.Required;
                        this.HasSignatureOnLayout = true;
                        continue;
                    }
                    else
                        continue;
                default:
                    continue;
            }
        }
        // In option 6, either a paper ID or a signature is enough, so the paper ID is not marked
        // as required there even though the layout requires it.
        this.ConsentBoxRequiredIndicator = this.PaperIdRequired && !IsOption6();
        this.SignatureBoxRequiredIndicator = false;
    }

    /// <summary>
    /// Returns the account's EmailsMinusMangage list from AccountEmailInfo, or an empty list when
    /// there is no account.
    /// </summary>
    public List<EmailInfo> PopulateEmailAddresses()
    {
        List<EmailInfo> emailInfoList = new List<EmailInfo>();
        if (this._acct != null)
        {
            AccountEmailInfo accountEmailInfo = new AccountEmailInfo(this._acct, true);
            emailInfoList.AddRange(accountEmailInfo.EmailsMinusMangage);
        }
        return emailInfoList;
    }

    /// <summary>
    /// Builds a new opt-in record stamped with the current local time for its capture, created and
    /// modified times. selectFields names the fields to save: ten fields always, plus
    /// object_type__v when its type is found and the signature fields only when the user has access
    /// to them.
    /// </summary>
    public void SaveOptInData(string? signatureInBase64, DateTime signatureDateTime)
    {
        if (this._acct == null)
            return;
        DateTime now = DateTime.Now;
        MMultiChannelConsent modelObject = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "multichannel_consent__v", null, eObjectState.New).Model as MMultiChannelConsent;
        modelObject.account__v = this._acct.id;
        modelObject.capture_datetime__v = new DateTime?(now);
        modelObject.opt_type__v = "opt_in__v";
        var selectedEmail = this.SelectedEmail;
        modelObject.channel_value__v = selectedEmail?.Email;
        // The source is stored only when an email address is present; otherwise it is an empty
        // string.
        modelObject.channel_source__v = !string.IsNullOrEmpty(selectedEmail?.Email) ? selectedEmail?.Source : string.Empty;
        modelObject.last_device__v = "winmodern__v";
        string userId = this.MetadataProvider.GetUserInfo()?.userId;
        modelObject.created_by__v = userId;
        modelObject.modified_by__v = userId;
        modelObject.created_date__v = now;
        modelObject.modified_date__v = new DateTime?(now);
        HashSet<string> selectFields = new HashSet<string>(new List<string>()
        {
            "account__v",
            "opt_type__v",
            "capture_datetime__v",
            "channel_value__v",
            "channel_source__v",
            "last_device__v",
            "created_by__v",
            "created_date__v",
            "modified_by__v",
            "modified_date__v"
        });
        var objectTypeByApiName = this.MetadataProvider.GetObjectTypeByApiName("approved_email__v", "multichannel_consent__v");
        if (objectTypeByApiName != null)
        {
            modelObject.object_type__v = objectTypeByApiName.id;
            selectFields.Add("object_type__v");
        }
        if (this.MetadataProvider.CheckFLS("multichannel_consent__v", "signature_id__v"))
        {
            modelObject.signature_id__v = this.PaperConsentIdData ?? string.Empty;
            selectFields.Add("signature_id__v");
        }
        if (this.MetadataProvider.CheckFLS("multichannel_consent__v", "signature_datetime__v")
            && this.MetadataProvider.CheckFLS("multichannel_consent__v", "signature__v"))
        {
            // The signature time is set only when signature data was passed in. With no signature,
            // the time stays null and the signature is saved as an empty string.
            modelObject.signature_datetime__v = !signatureInBase64.IsSomething() ? new DateTime?() : new DateTime?(now);
            modelObject.signature__v = signatureInBase64 ?? string.Empty;
            selectFields.Add("signature_datetime__v");
            selectFields.Add("signature__v");
        }
        IDataService instance = DataServiceFactory.GetInstance();
        instance.ObjectName = "multichannel_consent__v";
        instance.SelectFields = selectFields;
        instance.Save(modelObject);
        // Returns after saving without triggering an automatic send when the caller marked
        // queueing unsafe.
        if (!this._isSafeToQueue)
            return;
        RealTimeSyncUtils.TriggerAutoSend();
    }

    /// <summary>
    /// Checks run in this order: the email, then the signature, then the bounce status. The first
    /// failure sets errorMsg and returns false; success leaves errorMsg empty.
    /// </summary>
    public bool ValidateInputs(out string errorMsg)
    {
        errorMsg = string.Empty;
        if (!this.ValidateSelectedEmail())
        {
            errorMsg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_EMAIL_OPT_IN_VALIDATION_MSG, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Please complete the required information.");
            return false;
        }
        // In option 6, a signature or a paper ID accepts the input at once and skips the signature
        // and bounce checks. If neither is present, the checks below go on as usual.
        if (IsOption6())
        {
            if (this.HasSignatureData || this.PaperConsentIdData.IsSomething())
                return true;
        }
        if (!this.ValidateSignature())
        {
            errorMsg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_INVALID_SIGNATURE2, MessageCatalogConstants.MSG_CAT_TABLET, MessageCatalogConstants.MSG_DEF_TABLET_INVALID_SIGNATURE2);
            return false;
        }
        if (this._emailBounceCheckSupported && !this.ValidateBounceStatus())
        {
            errorMsg = string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_APPROVED_EMAIL_PREVENT_OPT_IN, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Cannot opt-in {0} due to a prior bounce or spam complaint."), this.SelectedEmail?.Email ?? string.Empty);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Rejects a null selection, an email that IsSomething does not accept, and the placeholder
    /// NoneText entry.
    /// </summary>
    private bool ValidateSelectedEmail()
    {
        return this.SelectedEmail != null && this.SelectedEmail.Email.IsSomething() && this.SelectedEmail.Email != ApprovedEmailUtils.NoneText;
    }

    /// <summary>
    /// Fails only when a signature is required and none has been captured.
    /// </summary>
    private bool ValidateSignature()
    {
        return !this.SignatureRequired || this.HasSignatureData;
    }

    /// <summary>
    /// Looks at the account's earlier consent records for this email, under either the account id
    /// or its mobile id when one is set, and asks for a case-insensitive match on the address. Only
    /// the newest record that has not expired decides the result.
    /// </summary>
    private bool ValidateBounceStatus()
    {
        if (!this.ValidateSelectedEmail())
            return false;
        // Single quotes are doubled so the address can be placed inside the quoted literal of the
        // filter.
        string email = this.SelectedEmail.Email.Replace("'", "''");
        HashSet<string> hashSet = new HashSet<string>(new List<string>()
        {
            "opt_expiration_date__v",
            "optout_event_type__v",
            "opt_type__v",
            "channel_value__v",
            "account__v",
            "capture_datetime__v",
            "product__v",
            "detail_group__v"
        });
        string filterExpression = string.Empty;
        filterExpression = !string.IsNullOrEmpty(this._acct.mobile_id__v) 
            ? $"(account__v='{this._acct.id}' OR account__v='{this._acct.mobile_id__v}') AND channel_value__v='{email}' COLLATE NOCASE AND IsDeleted='false'" 
            : $"account__v='{this._acct.id}' AND channel_value__v='{email}' COLLATE NOCASE AND IsDeleted='false'";
        IEnumerable<MMultiChannelConsent> source = DataServiceUtils.GetObjectsByQuery("multichannel_consent__v", hashSet, filterExpression).Cast<MMultiChannelConsent>();
        if (source.Count<MMultiChannelConsent>() > 0)
        {
            // Newest capture first. Records without a capture time sort last because
            // MCC_CaptureDateTime gives them DateTime.MinValue.
            foreach (MMultiChannelConsent modelObject in source.OrderByDescending<MMultiChannelConsent, DateTime>(x => this.MCC_CaptureDateTime(x)).ToList<MMultiChannelConsent>())
            {
                // A record whose expiration date is before today is skipped; one that expires
                // today still counts.
                if (modelObject.opt_expiration_date__v.HasValue
                    && modelObject.opt_expiration_date__v.Value.Date < DateTime.Today.Date)
                    continue;
                // Example: if the newest unexpired record is an opt-out with event bounced__v, the
                // result is false. An opt-in, or an opt-out for any other reason, gives true. No
                // records gives true.
                if (modelObject.opt_type__v != "opt_out__v")
                    return true;
                if (modelObject.optout_event_type__v == "bounced__v" || modelObject.optout_event_type__v == "marked_spam__v")
                    return false;
                return true;
            }
        }
        return true;
    }

    /// <summary>
    /// Supplies the sort key for ValidateBounceStatus, using DateTime.MinValue when the record or
    /// its capture time is null.
    /// </summary>
    private DateTime MCC_CaptureDateTime(MMultiChannelConsent mmc)
    {
        DateTime dateTime = DateTime.MinValue;
        if (mmc != null)
        {
            DateTime? captureDatetime = mmc.capture_datetime__v;
            if (captureDatetime.HasValue)
                return mmc.capture_datetime__v.Value;
        }
        return dateTime;
    }

    /// <summary>
    /// True only when signature_page__v is described and all six listed fields have definitions.
    /// </summary>
    private bool IsMultipleLanguagesSupported()
    {
        return this.MetadataProvider.GetDescribeObjectResult("signature_page__v", null) != null && new List<string>()
        {
            "signature_page__v",
            "disclaimer_country__v",
            "language__v",
            "status__v",
            "object_type__v",
            "disclaimer_text__v"
        }.All(fldname => this.MetadataProvider.GetFieldDefn("signature_page__v", fldname) != null);
    }

    /// <summary>
    /// Counts active, non-deleted signature pages of the given type with an active status. A null
    /// query result also gives false, because the null-conditional Count is then not greater than
    /// 0.
    /// </summary>
    private bool HasQualifiedSignaturePages(SignaturePageTypes signaturePageType)
    {
        var filterExpression =
            $"{"signature_page__v"} = '{signaturePageType}' and {"active__v"} = 'true' and {"IsDeleted"} = 'false' and {"status__v"} = 'active__v'";
        string str1 = "signature_page__v";
        HashSet<string> stringSet = new HashSet<string>();
        stringSet.Add("disclaimer_text__v");
        string filterExpression1 = filterExpression;
        return DataServiceUtils.GetObjectsByQuery(str1, (ICollection<string>) stringSet, filterExpression1)?.Count > 0;
    }

    /// <summary>
    /// Signature shown and required; paper ID shown but optional.
    /// </summary>
    private bool IsOption1()
    {
        return this.HasSignatureOnLayout
            && this.SignatureRequired
            && this.HasPaperIdOnLayout
            && !this.PaperIdRequired;
    }

    /// <summary>
    /// Signature shown and optional; no paper ID field.
    /// </summary>
    private bool IsOption2()
    {
        return this.HasSignatureOnLayout
            && !this.SignatureRequired
            && !this.HasPaperIdOnLayout
            && !this.PaperIdRequired;
    }

    /// <summary>
    /// No signature; paper ID shown but optional.
    /// </summary>
    private bool IsOption3()
    {
        return !this.HasSignatureOnLayout
            && !this.SignatureRequired
            && this.HasPaperIdOnLayout
            && !this.PaperIdRequired;
    }

    /// <summary>
    /// No signature; paper ID shown and required, so CanSaveEnabled also needs PaperConsentIdData.
    /// </summary>
    private bool IsOption4()
    {
        return !this.HasSignatureOnLayout
            && !this.SignatureRequired
            && this.HasPaperIdOnLayout
            && this.PaperIdRequired;
    }

    /// <summary>
    /// Signature and paper ID both shown and both optional.
    /// </summary>
    private bool IsOption5()
    {
        return this.HasSignatureOnLayout
            && !this.SignatureRequired
            && this.HasPaperIdOnLayout
            && !this.PaperIdRequired;
    }

    /// <summary>
    /// Signature and paper ID both shown and both required. Either one alone is enough for
    /// CanSaveEnabled and ValidateInputs.
    /// </summary>
    private bool IsOption6()
    {
        return this.HasSignatureOnLayout
            && this.SignatureRequired
            && this.HasPaperIdOnLayout
            && this.PaperIdRequired;
    }

    /// <summary>
    /// The checkbox only matters when ConsentText is not nothing by IsNothing; otherwise this
    /// passes whether or not the box is checked.
    /// </summary>
    private bool IsConsentTextWithChecked()
    {
        return this.ConsentText.IsNothing()
            || this.ConsentCheckboxChecked;
    }
}
