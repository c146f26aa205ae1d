/*
 * View model for the sample opt-in signing page of one account. The constructor loads the account,
 * builds the title from its formatted name and credentials label, and creates the language
 * disclaimer helper only when the signature page object is described. ConsentMessageText and
 * Disclaimer look up text by SelectedLanguage. When no language is selected, they choose the
 * disclaimer's default language as a side effect, which raises change notices for both.
 * SaveDisclaimerAndConsent reads these two properties and stores them as UTF-8 text attachments on
 * a consent record, while RecordErrors collects messages and cancel returns to the call report or
 * the previous page.
 */
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using SeltaVo.DesktopViewModel;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Interfaces;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels;

namespace SeltaVo.ViewModel.Call
{
    public class VMSampleOptInPage : TortenexObservableObject, IRecordErrorSupport
    {
        /// <summary>
        /// Resolved from the service locator by the field initializer, so it is available before
        /// either constructor body runs.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        private ObservableCollection<string> _recordErrors = new ObservableCollection<string>();

        /// <summary>
        /// Leaves Account, CallReport and the disclaimer helper unset, so title and subtitle stay
        /// empty.
        /// </summary>
        public VMSampleOptInPage()
        { }

        public VMSampleOptInPage(string accountId, VMCallReport callReport = null)
        {
            CallReport = callReport;
            // Runs before the account lookup, so the merge status is set even when no account is
            // found.
            ServiceLocator.Current.GetInstance<SeltaVo.Sync.AutoSyncMerge.IAutoSyncMergeManager>().SetMergeStatus(false);
            Account = (DataServiceUtils.GetObjectFromId("account__v", accountId) as MAccount);
            // When the id matches no account, title, subtitle and the disclaimer helper all keep
            // their defaults.
            if (Account == null) 
                return;
            PageTitle = Account.formatted_name__v;
            if (!String.IsNullOrEmpty(Account.credentials__v))
                PageTitle += ", " + _metadataProvider.GetPicklistLabel(Account.credentials__v, "account__v", "credentials__v");
            //Sample Opt-in
            PageSubTitle = SampleOptInMessageManager.GetSampleOptInMessage();
            // The helper is created only when signature_page__v is described. Disclaimer checks
            // the same condition before touching it, and ConsentMessageText creates it lazily
            // otherwise.
            if (_metadataProvider.GetDescribeObjectResult("signature_page__v") != null)
            {
                _languageDisclaimer = new LanguagesDisclaimers(Account.id, SignaturePageTypes.sample_consent__v);
            }
        }

        private MAccount _account;
        public MAccount Account
        {
            get => _account;
            set
            {
                // Both dependent texts read Account, so they are re-announced only when the value
                // actually changes.
                if (SetProperty(ref _account, value))
                {
                    RaisePropertyChanged(nameof(LicenseNumberText));
                    RaisePropertyChanged(nameof(ConsentMessageText));
                }
            }
        }

        private VMCallReport _callReport;
        public VMCallReport CallReport
        {
            get => _callReport;
            set => SetProperty(ref _callReport, value);
        }

        public ObservableCollection<string> RecordErrors
        {
            get
            {
                return this._recordErrors;
            }
            set
            {
                // Replacing the whole collection changes the count, so ErrorMessage is re-raised
                // too.
                if (this.SetProperty(ref this._recordErrors, value, "RecordErrors"))
                {
                    base.RaisePropertyChanged("ErrorMessage");
                }
            }
        }

        public virtual string ErrorMessage
        {
            get
            {
                // With 0 or 3 errors this shows the count followed by the localized errors text.
                // With exactly one error it shows that message, so First() never runs on an empty
                // collection.
                if (RecordErrors.Count != 1)
                {
                    return $"{RecordErrors.Count} {TabletMessageManager.GetErrorsMessage()}";
                }
                return RecordErrors.First();
            }
        }

        public virtual string ViewErrorMessage
        {
            get
            {
                return SyncMessageManager.GetViewErrorsMessage();
            }
        }

        public void ClearRecordErrorCollection()
        {
            // Clear does not go through the setter, so ErrorMessage is raised by hand.
            RecordErrors.Clear();
            RaisePropertyChanged("ErrorMessage");
        }

        #region Page Title and Sub Title
        private string _pageTitle = String.Empty;
        public string PageTitle
        {
            get { return _pageTitle; }
            set { SetProperty(ref _pageTitle, value); }
        }
        private string _pageSubTitle = String.Empty;
        public string PageSubTitle
        {
            get { return _pageSubTitle; }
            set { SetProperty(ref _pageSubTitle, value); }
        }
        #endregion
        #region Static Labels
        public string LabelCancel => CommonMessageManager.GetCancelMessage();
        public string LabelSave => CommonMessageManager.GetSaveMessage();
        public string LabelClear => CommonMessageManager.GetButtonClearSignatureMessage();
        #endregion

        public string LicenseNumberText
        {
            get
            {
                var licenseLabel = _metadataProvider.GetObjectFieldLabel("license__v", "address__v", string.Empty);
                // An empty label skips the address query entirely and shows no license line.
                if (string.IsNullOrEmpty(licenseLabel)) return string.Empty;
                var fields = new HashSet<string> { "id", "name__v", "primary_cda__v", "license__v"};
                var addresses = RepoAddress.GetAccountAddresses(Account.id, fields, true);
                // The primary CDA address wins. Otherwise ids are sorted descending and the first
                // shorter than 20 characters is used, so an 18-character id is kept while a
                // 36-character GUID is skipped.
                var address = addresses.Where(x => x.primary_cda__v).FirstOrDefault();
                // no primary address, use the SFDC Id over GUID
                if (address == null) address = addresses.OrderByDescending(x => x.id).Where(x => x.id.Length < 20).FirstOrDefault();
                // Shown as "label: license", or empty when no address qualifies.
                return address == null ? string.Empty : $"{licenseLabel}: {address.license__v}";
            }
        }
        public string PaperConsentLabel => _metadataProvider.GetObjectFieldLabel("signature_id__v", "multichannel_consent__v", "Paper Consent id");
        public bool ShowPaperConsentId => _metadataProvider.GetObjectField("signature_id__v", "multichannel_consent__v") != null;

        private LanguagesDisclaimers _languageDisclaimer;
        public string ConsentMessageText
        {
            get
            {
                // With the signature page inactive, the fixed localized consent message is always
                // returned.
                if (LanguagesDisclaimers.IsSignaturePageActive())
                {
                    if (SelectedLanguage != null)
                        return _languageDisclaimer.GetConsentByLanguage(SelectedLanguage.LanguageCode);
                    else
                    {
                        // Covers the case where the constructor did not create the helper.
                        if (_languageDisclaimer == null)
                            _languageDisclaimer = new LanguagesDisclaimers(Account.id, SignaturePageTypes.sample_consent__v);
                        var defaultLanguageCode = _languageDisclaimer.GetDefaultDisclaimerLanguage();

                        // With no languages, SelectedLanguage stays null and the fixed message is
                        // used.
                        if (Languages.Count == 0)
                            return SampleOptInMessageManager.GetSampleOptInConsentMessage();
                        // Setting SelectedLanguage here raises change notices for this property
                        // and Disclaimer, so the getter changes state and bindings re-read it.
                        SelectedLanguage = Languages.FirstOrDefault(x => x.LanguageCode == defaultLanguageCode);
                    }
                    // The default language code matched none of the languages.
                    if (SelectedLanguage == null)
                        return SampleOptInMessageManager.GetSampleOptInConsentMessage();
                    return _languageDisclaimer.GetConsentByLanguage(SelectedLanguage.LanguageCode);

                }
                return SampleOptInMessageManager.GetSampleOptInConsentMessage();
            }
        }

        public string Disclaimer
        {
            get
            {
                //if signsture page object is not support in this version
                if (_metadataProvider.GetDescribeObjectResult("signature_page__v") == null)
                {
                    // Returned without using _languageDisclaimer, which the constructor leaves
                    // null in this case.
                    return SampleOptInMessageManager.GetSampleOptInDisclaimerMessage();
                }
                if (SelectedLanguage != null)
                    return _languageDisclaimer.GetDisclaimerByLanguage(SelectedLanguage.LanguageCode);
                else
                {
                    // Same default-language selection as ConsentMessageText, which depends on the
                    // helper the constructor created when the signature page was described.
                    var defaultLanguageCode = _languageDisclaimer.GetDefaultDisclaimerLanguage();
                    SelectedLanguage = Languages.FirstOrDefault(x => x.LanguageCode == defaultLanguageCode);
                }
                // Unlike the consent text, no match yields an empty disclaimer rather than a fixed
                // message.
                if (SelectedLanguage == null)
                    return String.Empty;
                return _languageDisclaimer.GetDisclaimerByLanguage(SelectedLanguage.LanguageCode);
            }
        }

        private string _logoImage;
        public string LogoImage
        {
            get => _logoImage;
            set => SetProperty(ref _logoImage, value, "LogoImage");
        }

        private List<SignaturePageLanguage> _languages;
        /// <summary>
        /// Fetched on first access and cached for the life of the instance.
        /// </summary>
        public List<SignaturePageLanguage> Languages => _languages ?? (_languages = _languageDisclaimer.GetLanguages());

        /// <summary>
        /// Should the language icon be visible, depends on the Singature page object and the number of languages in the disclaimer task values field
        /// </summary>
        public bool LanguageIconVisibility => _metadataProvider.GetDescribeObjectResult("signature_page__v") != null && Languages.Count > 0;

        public string SignatureLanguageMessage => CommonMessageManager.GetLanguageMessage();
        private SignaturePageLanguage _SelectedLanguage;

        public SignaturePageLanguage SelectedLanguage
        {
            get
            {
                return _SelectedLanguage;
            }
            set
            {
                // Both language-dependent texts are refreshed only on an actual change.
                if (SetProperty(ref _SelectedLanguage, value))
                {
                    RaisePropertyChanged("ConsentMessageText");
                    RaisePropertyChanged("Disclaimer");
                }
            }

        }
        /// <summary>
        /// Cancel button command
        /// </summary>
        public CommunityToolkit.Mvvm.Input.RelayCommand Commandcancel__v
        {
            get
            {
                // A new command is built on each read of the property.
                return new CommunityToolkit.Mvvm.Input.RelayCommand(() => ReturnToPreviousPage());
            }
        }

        public void AddError(string errorMsg)
        {
            // Duplicate messages are not added again, but RecordErrors is still announced on every
            // call.
            if (!RecordErrors.Contains(errorMsg))
            {
                RecordErrors.Add(errorMsg);
                RaisePropertyChanged("ErrorMessage");
            }
            RaisePropertyChanged("RecordErrors");
        }
        /// <summary>
        /// Method to return to pervious page
        /// </summary>
        public void ReturnToPreviousPage()
        {
            if (CallReport != null)
            {
                // ReturnState is used only when ReturnToParentcall is set. Otherwise the call
                // report page is shown again with the same call report.
                if (CallReport.ReturnState != null && CallReport.ReturnToParentcall)
                {
                    CallReport.NavigationService.NavigateTo(CallReport.ReturnState);
                }
                else
                {
                    CallReport.NavigationService.Navigate("VCallReportPage", CallReport);
                }
            }
            else
            {
                // Without a call report, the application navigation service steps back.
                ServiceLocator.Current.GetInstance<INavigationService>().GoBack();
            }
        }

        public async Task SaveDisclaimerAndConsent(MMultiChannelConsent obj)
        {
            var disclaimerFld = _metadataProvider.GetObjectField("disclaimer_text_file__v", "multichannel_consent__v");
            var consentFld = _metadataProvider.GetObjectField("default_consent_text_file__v", "multichannel_consent__v");
            // The device id is fetched once and used to build both upload paths.
            var deviceID = await ServiceLocator.Current.GetInstance<Sync.IAutoSyncDownloadWebApiClient>().GetDeviceIDAsync(true, true, false);
            // Reading Disclaimer first may set SelectedLanguage, so the consent text read
            // afterwards uses the same language.
            var disclaimer = Disclaimer;
            // Saved only when the field exists, is an attachment and the text is non-empty. The
            // record field is updated only when the write succeeds.
            if (disclaimerFld?.IsAttachment == true && !String.IsNullOrEmpty(disclaimer))
            {
                var fileName = SaveAttachmentField(obj, deviceID, disclaimerFld.Name, disclaimer);
                if (!String.IsNullOrEmpty(fileName))
                {
                    obj.disclaimer_text_file__v = fileName;
                }
            }
            var consent = ConsentMessageText;
            if (consentFld?.IsAttachment == true && !String.IsNullOrEmpty(consent))
            {
                var fileName = SaveAttachmentField(obj, deviceID, consentFld.Name, consent);
                if (!String.IsNullOrEmpty(fileName))
                {
                    obj.default_consent_text_file__v = fileName;
                }
            }
        }

        /// <summary>
        /// Writes the text as UTF-8 bytes to a generated .txt upload path for the given field. It
        /// returns that path on success and null on failure.
        /// </summary>
        private string SaveAttachmentField(MMultiChannelConsent obj, string deviceId, string attachmentField, string strVal)
        {
            var fileService = ServiceLocator.Current.GetInstance<IAttachmentFieldService>();
            var filePath = fileService.GenerateUploadFilePath(deviceId, attachmentField, "txt");
            var result = fileService.SaveAttachmentField("multichannel_consent__v", obj.id, attachmentField, System.Text.Encoding.UTF8.GetBytes(strVal), filePath);
            return result ? filePath : null;
        }

    }
}
