/*
 * Prepares the approved-email page for several entry points and collects recipient alerts for it.
 * SuggestionsSendEmail, MyInsightsSendEmail and the two meeting subclasses each build an
 * ApprovedEmailEntryModule and pass accounts and preselected content to
 * ApprovedEmailUtils.ToApprovedEmailPage. For suggestions, the module carries PreSaveAction, which
 * writes the matched suggestion id into each sent email, and PostSaveAction, which creates email
 * feedback records for the same matches and may start an auto send. Both actions match emails to
 * suggestion items in the same way: by template, then by fragments, then by falling back to a
 * product-only item. The two IEmailPageAlertProvider classes run EmailValidation checks for one
 * account and return the alerts they get.
 */
using System.Collections.Concurrent;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Channels;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Services.Interfaces.Analytics;
using Tortenex.CrmDesktop.Services.Interfaces.Core;
using Tortenex.CrmDesktop.Services.Interfaces.MedicalInquiry;
using Tortenex.CrmDesktop.Universal.Events;
using Tortenex.CrmDesktop.Universal.Interfaces;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.ValroNor.Utils;
using Tortenex.CrmDesktop.Views.Controls;
using Tortenex.CrmDesktop.Views.ViewModels;
using MelneDor.Common.Wrappers;
using SeltaVo.Extensions;
using MelneDor.Core.Common;
using MelneDor.Core.Email;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Sync;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.Email;
using SeltaVo.View.Pages;
using SeltaVo.View.Pages.Email;
using SeltaVo.View.Views.Pages.Email;
using SeltaVo.ViewModel.Search;
using SeltaVo.WebServiceClient.Response;

namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// Holds at most one account and the suggestion items chosen for it; the same item list feeds
    /// the page content and both save actions.
    /// </summary>
    internal class SuggestionsSendEmail : ToEmailPageAbstract
    {
        /// <summary>
        /// One suggestion's email content; Template is null or empty for a suggestion that only
        /// names products. Products and Fragments have no setters, so callers fill the lists
        /// returned by the getters.
        /// </summary>
        public class SuggestionsEmailItem
        {
            public string SuggestionId { get; set; }
            public string Template { get; set; }
            public List<string> Products
            {
                get { return _products; }
            }

            public List<string> Fragments
            {
                get { return _fragments; }
            }

            private List<string> _products = new List<string>();
            private List<string> _fragments = new List<string>();
        }

        /// <summary>
        /// Stays null when the constructor gets a null account, which makes IsValid return false.
        /// </summary>
        private List<MAccount> _accts;
        /// <summary>
        /// Stays null when the constructor gets null items; otherwise it is a list copied from the
        /// given sequence.
        /// </summary>
        private List<SuggestionsEmailItem> _suggestItems;
        /// <summary>
        /// Resolved once when the instance is created; PreSaveAction uses it to look up the
        /// suggestion__v field on sent_email__v.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public SuggestionsSendEmail(MAccount account, IEnumerable<SuggestionsEmailItem> suggestionItems)
        {
            if (account != null)
            {
                _accts = new List<MAccount> { account };
            }
            if (suggestionItems != null)
            {
                _suggestItems = suggestionItems.ToList();
            }
        }

        /// <summary>
        /// Flattens the products of every item into one list, keeping duplicates, and pairs each
        /// non-empty template with a copy of its fragment list; items without a template add only
        /// products. Example: A(template T1, fragments f1,f2, product P1) and B(no template,
        /// product P2) give products [P1,P2] and templates [(T1,[f1,f2])]. No single template or
        /// fragment id is passed, only these lists.
        /// </summary>
        public override void ToApprovedEmailPage(IEnumerable<AccountEmailInfo> accts, TortenexNavigationState returnedState)
        {
            if (accts == null || accts.Count() == 0)
                return;

            // In this class SaveContentBeforeEmailPage returns true, so the flow continues.
            if (!SaveContentBeforeEmailPage())
                return;

            List<string> listForProducts = new List<string>();
            List<Tuple<string, List<string>>> listForTemplateAndFragments = new List<Tuple<string, List<string>>>();

            foreach (SuggestionsEmailItem item in _suggestItems)
            {
                listForProducts.AddRange(item.Products);
                if (!String.IsNullOrEmpty(item.Template))
                    listForTemplateAndFragments.Add(new Tuple<string, List<string>> (item.Template, item.Fragments.ToList()));
            }
            ApprovedEmailUtils.ToApprovedEmailPage(accts, EntryModule(), returnedState, true, null, null, listForProducts, listForTemplateAndFragments);
        }
        /// <summary>
        /// Stamps each sent email with the id of its matching suggestion item, then adds
        /// suggestion__v to the service's select fields. If the field is missing or not editable,
        /// it returns without changing any email or the select fields.
        /// </summary>
        private async void PreSaveAction(IEnumerable<SObject> sentEmails, IDataService svc, object param1)
        {
            if (sentEmails == null || sentEmails.Count() == 0 || svc == null)
            {
                return;
            }

            var suggestionIdField = _metadataProvider.GetObjectField("suggestion__v", "sent_email__v", true);
            if (suggestionIdField == null || !suggestionIdField.Editable)
                return;

            foreach (SObject s in sentEmails)
            {
                MSentEmail sentEmail = s as MSentEmail;
                if (sentEmail != null)
                {
                    // Match sent email with right suggestion (using template, template could be null to
                    // indentify suggestion with product as it doesn't associated a given template)
                    SuggestionsEmailItem foundItem = null;

                    // Iterate over all suggestion emails
                    List<SuggestionsEmailItem> foundItems = _suggestItems.Where(x => x.Template == sentEmail.approved_email_template__v).ToList();
                    // A single template match is taken as is, without comparing fragments.
                    if (foundItems.Count == 1)
                    {
                        foundItem = foundItems[0];
                    }
                    else if (foundItems.Count > 1)
                    {
                        // Need to match by content, get the matched item which will also 
                        // match the sent email
                        string[] fragments = sentEmail.email_fragments__v.Split(',', StringSplitOptions.RemoveEmptyEntries);
                        List<string> allFragments = new List<string>();
                        foreach (string fragment in fragments)
                        {
                            allFragments.Add(fragment.Trim());
                        }

                        foreach (SuggestionsEmailItem item in foundItems)
                        {
                            bool isMatched = true;
                            foreach (string fragment in allFragments)
                            {
                                if (!item.Fragments.Contains(fragment))
                                {
                                    isMatched = false;
                                    break;
                                }
                            }

                            if (isMatched)
                            {
                                foundItem = item;
                                break;
                            }
                        }
                    }
                    
                    // The fallback is the first item with a null or empty template, and it applies
                    // also when no item had the email's template. If there is none, the email is
                    // left unchanged.
                    if (foundItem == null)
                    {
                        // If not found at last, get the product based suggestion
                        foundItem = _suggestItems.FirstOrDefault(x => String.IsNullOrEmpty(x.Template));
                    }

                    if (foundItem != null)
                    {
                        sentEmail.suggestion__v = foundItem.SuggestionId;
                    }
                }
            }

            // Runs once after the loop, so the field is added even if no email got a suggestion
            // id.
            svc.SelectFields.Add("suggestion__v");
        }

        /// <summary>
        /// Repeats PreSaveAction's matching and, for each matched item, loads the suggestion and
        /// creates an Email feedback record tied to the sent email's id. Auto sync merging is
        /// turned off while the records are created.
        /// </summary>
        private async void PostSaveAction(IEnumerable<SObject> sentEmails, IDataService svc, object param1)
        {
            if (sentEmails == null || sentEmails.Count() == 0 || svc == null)
            {
                return;
            }

            var mergeManager = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>();
            // At the end the merge status is not restored to a saved value; it is set from
            // CheckCurrentNavMergeStatus.
            mergeManager.SetMergeStatus(false);

            bool isTriggerAsyncMessage = false;
            foreach (SObject s in sentEmails)
            {
                MSentEmail sentEmail = s as MSentEmail;
                if (sentEmail != null)
                {
                    // Match sent email with right suggestion (using template, template could be null to
                    // indentify suggestion with product as it doesn't associated a given template)
                    SuggestionsEmailItem foundItem = null;

                    // Iterate over all suggestion emails
                    List<SuggestionsEmailItem> foundItems = _suggestItems.Where(x => x.Template == sentEmail.approved_email_template__v).ToList();
                    if (foundItems.Count == 1)
                    {
                        foundItem = foundItems[0];
                    }
                    else if (foundItems.Count > 1)
                    {
                        // Need to match by content, get the matched item which will also 
                        // match the sent email
                        string[] fragments = sentEmail.email_fragments__v.Split(',', StringSplitOptions.RemoveEmptyEntries);
                        List<string> allFragments = new List<string>();
                        foreach (string fragment in fragments)
                        {
                            allFragments.Add(fragment.Trim());
                        }

                        foreach (SuggestionsEmailItem item in foundItems)
                        {
                            bool isMatched = true;
                            foreach (string fragment in allFragments)
                            {
                                if (!item.Fragments.Contains(fragment))
                                {
                                    isMatched = false;
                                    break;
                                }
                            }

                            if (isMatched)
                            {
                                foundItem = item;
                                break;
                            }
                        }
                    }

                    // Same product-only fallback as in PreSaveAction, so both actions pick the
                    // same item for a given email.
                    if (foundItem == null)
                    {
                        // If not found at last, get the product based suggestion
                        foundItem = _suggestItems.FirstOrDefault(x => String.IsNullOrEmpty(x.Template));
                    }

                    if (foundItem != null)
                    {
                        MSuggestion suggestion = RepoSuggestions.GetSuggestionForSmartLink(foundItem.SuggestionId);
                        // The non-short-circuit | makes CreateSuggestionFeedbackRecord run for
                        // every matched email even after an earlier one returned true; || would
                        // skip the call after the first true result.
                        isTriggerAsyncMessage = isTriggerAsyncMessage | SuggestionUtils.CreateSuggestionFeedbackRecord(SuggestionRecordType.Email, suggestion, null, null, sentEmail.id);
                    }
                }
            }

            if (isTriggerAsyncMessage)
            {
                // Fires at most once per save, however many feedback records asked for it.
                RealTimeSyncUtils.TriggerAutoSend();
            }

           mergeManager.SetMergeStatus(CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
        }

        /// <summary>
        /// A new module is built on each call, carrying the Suggestions entry point with
        /// PreSaveAction before the save and PostSaveAction after it.
        /// </summary>
        public override ApprovedEmailEntryModule EntryModule()
        {
            return new ApprovedEmailEntryModule(ApprovedEmailEntryPoint.Suggestions, PreSaveAction, null, true, PostSaveAction);
        }

        /// <summary>
        /// True only when the constructor received a non-null account.
        /// </summary>
        public override bool IsValid()
        {
            return _accts != null && _accts.Count > 0;
        }

        public override List<MAccount> GetAccounts()
        {
            return _accts;
        }

        public override bool SaveContentBeforeEmailPage()
        {
            return true;
        }

        /// <summary>
        /// No return state is supplied; callers pass their own state to ToApprovedEmailPage.
        /// </summary>
        public override TortenexNavigationState ReturnState()
        {
            return null;
        }
    }

    /// <summary>
    /// A call-report email from a Teams meeting. The module uses the base class's _vm model id and
    /// PreSaveAction, and it hands the call report over as Param1.
    /// </summary>
    internal class MsTeamsMeetingSendEmail : CallReportSendEmail
    {
        private VMCallReport _callReport;
        /// <summary>
        /// The view model is kept here as well as being passed to the base constructor, so
        /// EntryModule can set Param1.
        /// </summary>
        public MsTeamsMeetingSendEmail(VMCallReport vm) : base(vm)
        {
            _callReport = vm;
        }

        public override ApprovedEmailEntryModule EntryModule()
        {
            return new ApprovedEmailEntryModule(ApprovedEmailEntryPoint.MSTeams, PreSaveAction, _vm.Model.id, false, null)
            {
                Param1 = _callReport
            };
        }
        /// <summary>
        /// Checks IsValid, turns the accounts into AccountEmailInfo entries and stops if none
        /// result. It then calls the two-argument overload with this object's ReturnState().
        /// </summary>
        public void ToApprovedEmailPage(List<MAccount> accts)
        {
            if (!IsValid())
                return;

            var emailInfos = ApprovedEmailUtils.AccountToAccountEmailInfo(accts);
            if (emailInfos == null || emailInfos.Count == 0)
            {
                return;
            }
            var returnState = ReturnState();
            ToApprovedEmailPage(emailInfos, returnState);
        }
    }

    /// <summary>
    /// Same flow as MsTeamsMeetingSendEmail but with the RemoteMeeting entry point, which
    /// ValidationsForPreviewEmail also treats as passing the module to product checks.
    /// </summary>
    internal class EngageMeetingSendEmail : CallReportSendEmail
    {
        private VMCallReport _callReport;

        public EngageMeetingSendEmail(VMCallReport vm) : base(vm)
        {
            _callReport = vm;
        }

        public override ApprovedEmailEntryModule EntryModule()
        {
            return new ApprovedEmailEntryModule(ApprovedEmailEntryPoint.RemoteMeeting, PreSaveAction, _vm.Model.id, false, null)
            {
                Param1 = _callReport
            };
        }
        /// <summary>
        /// Returns quietly when the object is invalid or no email info results from the accounts.
        /// </summary>
        public void ToApprovedEmailPage(List<MAccount> accts)
        {
            if (!IsValid())
                return;

            var emailInfos = ApprovedEmailUtils.AccountToAccountEmailInfo(accts);
            if (emailInfos == null || emailInfos.Count == 0)
            {
                return;
            }
            var returnState = ReturnState();
            ToApprovedEmailPage(emailInfos, returnState);
        }
    }

    /// <summary>
    /// Opens the email page for one account with a template and fragments selected in advance. No
    /// products are passed, and the module has no save actions.
    /// </summary>
    internal class MyInsightsSendEmail : ToEmailPageAbstract
    {
        private List<MAccount> _accts;
        private string _selectedTemplateId;
        private List<string> _selectedFragmentIds;

        /// <summary>
        /// templateId and fragmentIds are stored as given, null included, and passed on unchanged.
        /// </summary>
        public MyInsightsSendEmail(MAccount acct, string templateId, List<string> fragmentIds)
        {
            if (acct != null)
            {
                _accts = new List<MAccount> { acct };
            }
            _selectedTemplateId = templateId;
            _selectedFragmentIds = fragmentIds;
        }

        public override ApprovedEmailEntryModule EntryModule()
        {
            // Neither a pre-save nor a post-save action is given, so sends from this entry point
            // are not changed or followed up here.
            return new ApprovedEmailEntryModule(ApprovedEmailEntryPoint.MyInsights, null, null, true, null);
        }

        public override List<MAccount> GetAccounts()
        {
            return _accts;
        }

        public override bool IsValid()
        {
            return _accts != null && _accts.Count > 0;
        }

        public override TortenexNavigationState ReturnState()
        {
            return null;
        }

        public override bool SaveContentBeforeEmailPage()
        {
            return true;
        }

        public override void ToApprovedEmailPage(IEnumerable<AccountEmailInfo> accts, TortenexNavigationState returnedState)
        {
            if (accts == null || accts.Count() == 0)
            {
                return;
            }

            // Passes the preselected template and fragment ids in place of the product and
            // template/fragment lists that SuggestionsSendEmail uses.
            ApprovedEmailUtils.ToApprovedEmailPage(accts, EntryModule(), returnedState, true, _selectedTemplateId, _selectedFragmentIds, null, null);
        }
    }

    /// <summary>
    /// Collects the alerts for previewing an email to one recipient, covering the address, opt
    /// type, consent, each product and each segment.
    /// </summary>
    internal class ValidationsForPreviewEmail : IEmailPageAlertProvider
    {
        private AccountEmailInfo _account;
        private List<MProduct> _products;
        private HashSet<string> _segments;
        private string _detailGroup;
        private MContentType _contentType;
        private ApprovedEmailEntryModule _entryPointModule;
        private bool _shouldCheckConsent;
        private bool _shouldCheckOptType;
        private bool _limitToOneRestrictedProductPerRecipient;
        /// <summary>
        /// Each check is run for every product in turn, with restriction checked before allowed
        /// status.
        /// </summary>
        private List<Func<AccountEmailInfo, MProduct, Object, EmailPageAlert>> RunChecks = new List<Func<AccountEmailInfo, MProduct, object, EmailPageAlert>>
        {
            EmailValidation.CheckRestrictedProduct,
            EmailValidation.CheckAllowedProduct
        };

        public ValidationsForPreviewEmail(AccountEmailInfo accountEmailInfo, IEnumerable<MProduct> products,
            HashSet<string> segments, MContentType contentType, string detailGroup,
            ApprovedEmailEntryModule entryPointModule, bool shouldCheckConsent, bool shouldCheckOptType, bool limitToOneRestrictedProductPerRecipient)
        {
            _account = accountEmailInfo;
            // The products are copied into a list once, so Alerts can index and re-enumerate them.
            _products = products.ToList();
            _segments = segments;
            _detailGroup = detailGroup;
            _contentType = contentType;
            _entryPointModule = entryPointModule;
            _shouldCheckConsent = shouldCheckConsent;
            _shouldCheckOptType = shouldCheckOptType;
            _limitToOneRestrictedProductPerRecipient = limitToOneRestrictedProductPerRecipient;
        }

        /// <summary>
        /// Alerts come in a fixed order: empty address, bounced address, opt-type never, consent,
        /// per-product checks, then at most one segment alert.
        /// </summary>
        public IEnumerable<EmailPageAlert> Alerts()
        {
            List<EmailPageAlert> alerts = new List<EmailPageAlert>();

            var txtEmailAddrErrorAlert = EmailValidation.CheckEmptyEmailAddress(_account, null, null);
            if (txtEmailAddrErrorAlert != null)
            {
                alerts.Add(txtEmailAddrErrorAlert);
            }

            var txtBouncedEmailError = EmailValidation.CheckBouncedEmailAlert(_account, null, null);
            if (txtBouncedEmailError != null)
            {
                alerts.Add(txtBouncedEmailError);
            }

            bool isMedicalInquiry = _entryPointModule != null && _entryPointModule.EntryPoint == ApprovedEmailEntryPoint.MedicalInquiry;
            bool isRemoteMeeting = _entryPointModule != null && _entryPointModule.EntryPoint == ApprovedEmailEntryPoint.RemoteMeeting;
            bool isMsTeamsMeeting = _entryPointModule != null && _entryPointModule.EntryPoint == ApprovedEmailEntryPoint.MSTeams;

            if (_shouldCheckOptType)
            {
                var optTypeNeverAlert = EmailValidation.CheckOptTypeNever(_account, null, null);
                if (optTypeNeverAlert != null)
                {
                    alerts.Add(optTypeNeverAlert);
                    // An opt-type-never alert ends the checks early. Address alerts already found
                    // are returned with it, and consent, product and segment checks are skipped.
                    return alerts;
                }
            }

            if (_shouldCheckConsent)
            {
                // Consent is checked against the first product only, and only when there is a
                // product or a content type. With neither, no consent check runs.
                MProduct firstProduct = null;
                if (_products.Count > 0)
                {
                    firstProduct = _products.ElementAt(0);
                }

                if (firstProduct != null || _contentType != null)
                {
                    var optInFromMultichannelNeverAlert = EmailValidation.CheckOptInFromMultiChannelConsent(_account, firstProduct, _contentType, _detailGroup, _entryPointModule);
                    if (optInFromMultichannelNeverAlert != null)
                    {
                        alerts.Add(optInFromMultichannelNeverAlert);
                    }
                }

            }

            foreach (var check in RunChecks)
            {
                foreach (var product in _products)
                {
                    // The entry module is passed to the product checks only for MedicalInquiry,
                    // RemoteMeeting and MSTeams; every other entry point gets a null context.
                    var context = (isMedicalInquiry || isRemoteMeeting || isMsTeamsMeeting) ? _entryPointModule : null;

                    var alert = check(_account, product, context);
                    if (alert != null)
                    {
                        // With the limit on, once any AccountProductRestriction alert is in the
                        // list, every later product alert of any type is dropped. Example:
                        // restricted P1 and P2 give only P1's alert.
                        if (_limitToOneRestrictedProductPerRecipient)
                        {
                            if (alerts
                            .Any(x => x.EmailAlertType == EmailAlertType.AccountProductRestriction))
                            {
                                continue;
                            }

                        }

                        alerts.Add(alert);
                    }
                }
            }

            // Segments are checked in set order; at the second segment that yields an alert, the
            // loop stops, so at most one segment restriction is reported.
            foreach (var segment in _segments)
            {
                var segAlert = EmailValidation.CheckSegment(_account, segment);

                if (segAlert != null)
                {
                    if (alerts
                            .Any(x => x.EmailAlertType == EmailAlertType.AccountSegmentRestriction))
                    {
                        break;
                    }
                    alerts.Add(segAlert);
                }
            }
            return alerts;
        }
    }

    /// <summary>
    /// Runs the recipient-level checks for one account; no product is involved, so every check gets
    /// a null product.
    /// </summary>
    internal class ValidattionsForRecipientPanel : IEmailPageAlertProvider
    {

        private AccountEmailInfo _account;
        private ApprovedEmailEntryModule _entryPointModule;
        /// <summary>
        /// The checks run in this order, so the alerts come out as address, send frequency, bounce.
        /// </summary>
        private List<Func<AccountEmailInfo, MProduct, Object, EmailPageAlert>> RunChecks = new List<Func<AccountEmailInfo, MProduct, object, EmailPageAlert>>
        {
           EmailValidation.CheckEmptyEmailAddress,
           EmailValidation.CheckHowManyEmailsInTimePeriod,
           EmailValidation.CheckBouncedEmailAlert,
        };

        public ValidattionsForRecipientPanel(AccountEmailInfo accountEmailInfo, ApprovedEmailEntryModule entryPointModule)
        {
            _account = accountEmailInfo;
            _entryPointModule = entryPointModule;
        }

        public IEnumerable<EmailPageAlert> Alerts()
        {
            List<EmailPageAlert> alerts = new List<EmailPageAlert>();


            object alertsContext = null;

            // The entry module becomes the context only when ApprovedEmailUtils says the
            // emails-in-time-period check should be skipped for it. The same context is passed to
            // all three checks.
            if (ApprovedEmailUtils.ShouldNotCheckHowManyEmailsInTimePeriod(_entryPointModule))
            {
                alertsContext = _entryPointModule;
            }

            foreach (var check in RunChecks)
            {
                var alert = check(_account, null, alertsContext);
                if (alert != null)
                {
                    alerts.Add(alert);
                }
            }
            return alerts;
        }
    }
}
