/*
 * Holds the state for composing, previewing, scheduling and saving an approved email built from a
 * template and its fragments: selected fragments, tokens, BCC addresses, the scheduled time, and
 * WebView2 data for custom text inputs. The constructor wires the commands and registers the
 * validation checks. It turns on BCC from field metadata and, for the remote meeting entry point,
 * reads dial-in numbers and meeting details from the call report. ComposerContext selects create,
 * edit-saved or view-saved mode, and the editability and visibility flags derive from it.
 * ShouldRaisePropertyChanged gates the notifications from TemplateId and AccountEmail; turning it
 * on re-raises the preview properties and runs validation.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.Input;
using DataModelsShared.ECM.ApprovedEmail;
using DataModelsShared.RemoteMeeting;
using DataModelsShared.Template;
using DynamicData.Binding;
using HtmlAgilityPack;
using Metadata;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json.Linq;
using Prism.Logging;
using ReactiveUI;
using Vanara.PInvoke;
using Tortenex.CrmDesktop.Common.DataModels;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Repository.Interfaces.VaultProxy;
using SeltaVo.API.Handlers;
using SeltaVo.Dissemination.TortenexContent;
using SeltaVo.Icons;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Services.API;
using SeltaVo.Services.Api.TortenexContent;
using SeltaVo.Settings;
using SeltaVo.Settings.DefaultData;
using SeltaVo.Utils;
using SeltaVo.Utils.Crypto;
using SeltaVo.View;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.Email;
using SeltaVo.View.Pages;
using Tortenex.CrmDesktop.Log;
using SeltaVo.ViewModel.RemoteMeeting;
using VelreVo.Model;
using VelreVo.Services;
using MDataAccessor = Tortenex.CrmDesktop.Repository.Interfaces.VaultProxy.IDataAccessor;
using MField = Metadata.SeltaVo.Metadata.VaultObject.Field;
using MFieldWrapper = Tortenex.CrmDesktop.Repository.Interfaces.VaultProxy.InternalFieldWrapper;
using MFkeyCollection = System.Collections.Generic.IDictionary<string, string>;
using MFQueryBuilder = Tortenex.CrmDesktop.Repository.Interfaces.VaultProxy.QueryFilterBuilder;
using MFQueryFilter = Tortenex.CrmDesktop.Repository.Interfaces.VaultProxy.QueryFilter;
using MFQueryResult = System.Collections.Generic.IReadOnlyDictionary<string, System.Collections.Generic.IReadOnlyDictionary<string, object>>;
using MFRecord = System.Collections.Generic.IReadOnlyDictionary<string, object>;
using MFRecordList = System.Collections.Generic.IEnumerable<System.Collections.Generic.IReadOnlyDictionary<string, object>>;
using Windows.Web.Http;
using Microsoft.UI.Dispatching;
using Tortenex.CrmDesktop.Common.Configuration;
using Tortenex.CrmDesktop.Repository.FilterPredicates;
using Tortenex.CrmDesktop.VqlAnalyzer.Query;
using SeltaVo.Infrastructure;
using SeltaVo.Model.util;
using SeltaVo.Repository.Base;
using SeltaVo.Services.Job;
using SeltaVo.Services.Data;
using SeltaVo.Utils.DisplayRules;
using SeltaVo.Services.Interfaces.Api.TortenexContent;
using SeltaVo.Repository.MyInsightsData;
using SeltaVo.Services.Data.Filters;
using SeltaVo.Repository.Queries;
using ValueValidationHelper = SeltaVo.Utils.ValueValidationHelper;
using Tortenex.CrmDesktop.Services.Core.VqlAnalyzer.Ast;
using SeltaVo.Dissemination;
using SeltaVo.Services.Interfaces.Api;

namespace SeltaVo.ViewModel.Email
{
    public partial class VMPreviewEmail : TortenexObservableObject
    {
        /// <summary>
        /// JavaScript injected into the preview page that restores the faint 1px border on all four
        /// sides of the element with the given id. VALIDATETEXTFUNCT calls it by the name
        /// ClearCustomText, so that name must stay in step.
        /// </summary>
        private const string CLEARTEXTFUNCT = "function ClearCustomText(objectName) {\r\n" +
                                              "    var element = document.getElementById(objectName);\r\n" +
                                              "    element.style.borderBottom = '1px solid rgba(0, 0, 0, 0.06)';\r\n" +
                                              "    element.style.borderTop = '1px solid rgba(0, 0, 0, 0.06)';\r\n" +
                                              "    element.style.borderLeft = '1px solid rgba(0, 0, 0, 0.06)';\r\n" +
                                              "    element.style.borderRight = '1px solid rgba(0, 0, 0, 0.06)';\r\n" +
                                              "}";

        /// <summary>
        /// JavaScript that marks the element with the given id as invalid with a 2px red bottom
        /// border and faint borders on the other sides. VALIDATETEXTFUNCT calls it by the name
        /// CustomTextError.
        /// </summary>
        private const string ERRORTEXTFUNCT = "function CustomTextError(objectName) {\r\n    var element = document.getElementById(objectName);\r\n    element.style.borderBottom = '2px solid #C42B1C';  // Error bottom border\r\n    element.style.borderTop = '1px solid rgba(0, 0, 0, 0.06)';\r\n    element.style.borderLeft = '1px solid rgba(0, 0, 0, 0.06)';\r\n    element.style.borderRight = '1px solid rgba(0, 0, 0, 0.06)';\r\n}";

        /// <summary>
        /// JavaScript that treats a textbox whose value is empty after trimming as an error, and
        /// otherwise clears the error style. It only works if CLEARTEXTFUNCT and ERRORTEXTFUNCT are
        /// in the same page, because it calls both by name.
        /// </summary>
        private const string VALIDATETEXTFUNCT = "function ValidateTextbox(objectName) {\r\n" +
                                                 "            var textbox = document.getElementById(objectName);\r\n" +
                                                 "            if (textbox.value.trim() === '') {\r\n" +
                                                 "                // Set border to red\r\n" +
                                                 "                CustomTextError(objectName);\r\n" +
                                                 "            } else {\r\n" +
                                                 "                // Remove red border\r\n" +
                                                 "                ClearCustomText(objectName);\r\n" +
                                                 "            }\r\n" +
                                                 "        }";

        /// <summary>
        /// JavaScript that, once the DOM is loaded, sizes every textarea whose id starts with
        /// CustomText_ to its content. It also turns Enter into a space at the cursor, so a value
        /// stays on one line. For example, with the cursor at 5 in "HelloWorld", Enter gives "Hello
        /// World" and moves the cursor to 6. adjustHeight sets the height to auto before reading
        /// scrollHeight so that a box can shrink as well as grow.
        /// </summary>
        private string ADJUSTTEXTAREAFUNCTION = "\r\n" +
                                                "            document.addEventListener('DOMContentLoaded', function () {\r\n" +
                                                "              const textareas = document.querySelectorAll('textarea[id^=\"CustomText_\"]');\r\n" +
                                                "\r\n" +
                                                "              textareas.forEach(textarea => {\r\n" +
                                                "                adjustHeight(textarea); \r\n" +
                                                "\r\n" +
                                                "                // Prevent Enter key from creating a new line and insert a space instead\r\n" +
                                                "                textarea.addEventListener('keydown', function (e) {\r\n" +
                                                "                  if (e.key === 'Enter') {\r\n" +
                                                "                    e.preventDefault();\r\n" +
                                                "                    const cursorPosition = textarea.selectionStart;\r\n" +
                                                "                    const textBefore = textarea.value.substring(0, cursorPosition);\r\n" +
                                                "                    const textAfter = textarea.value.substring(cursorPosition);\r\n" +
                                                "                    textarea.value = textBefore + ' ' + textAfter; \r\n" +
                                                "                    textarea.selectionStart = textarea.selectionEnd = cursorPosition + 1;\r\n" +
                                                "                    adjustHeight(textarea); \r\n" +
                                                "                  }\r\n" +
                                                "                });\r\n" +
                                                "              });\r\n" +
                                                "            });\r\n" +
                                                "\r\n" +
                                                "            function adjustHeight(textarea) {\r\n" +
                                                "                textarea.style.height = 'auto'; \r\n" +
                                                "                textarea.style.height = `${textarea.scrollHeight}px`; \r\n" +
                                                "            }";

        // Token types for a2a content transformations
        private const string TOKEN_REQUIRES_REVIEW = "requiresReview";

        /// <summary>
        /// Resolved from the service locator on each access, unlike the _metadataProvider field,
        /// which is resolved once per instance.
        /// </summary>
        private static IMetadataProvider MetadataProvider =>
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        // Max length of the user input
        private const int MaxUserInputLength = 32000;

        // Local cache entry for the legacy Email Fragments
        private const string ConfigKeyCustomContent = "customContent";

        // New key replaces above ConfigKeyCustomContent
        // Contains template configuration that applies to all fragments selected on the Approved Email
        private const string ConfigKeyCustomContentTemplateFragment = "customContent.templateFragment";

        // Contains fragment configurations for all recently performed fragment selections
        private const string ConfigKeyCustomContentEmailFragments = "customContent.emailFragments";

        private MApprovedDocument _EmailTemplate = null;
        /// <summary>
        /// Replacing or changing this collection raises ShowAddDocument through the subscription
        /// made at the end of the constructor.
        /// </summary>
        private ObservableCollection<IEmailFragmentSummary> _SelectedFragments = new ObservableCollection<IEmailFragmentSummary>();
        private HashSet<string> _UsedTokens = new HashSet<string>();
        private HashSet<string> _SubjectTokens = new HashSet<string>();
        private HashSet<string> _ClearSubjectTokens = new HashSet<string>();
        private uint _MinimumFragments;
        private uint _MaximumFragments;

        // Action to perform custom pre-save actions, if any. Associated from an EmailFragmentCustomizer.
        public Action<IEnumerable<MSentEmail>, IDataService, object> PreSaveSentEmail = null;

        // Validation checks for the current email content.
        private List<Func<List<EmailPageAlert>>> _validationChecks;


        /// <summary>
        /// May be null. The constructor guards every use with a null check, so that without it
        /// neither user BCC nor remote meeting details are set up.
        /// </summary>
        private ApprovedEmailEntryModule _entryPointModule;
        AddCKEditorControl _addRichEdit = new AddCKEditorControl();

        // A HashSet maintaining the CustomText index that are populated.
        private HashSet<int> _customTextIndices = new HashSet<int>();
        private HashSet<int> _customValidatendices = new HashSet<int>();
        private GlobalDialInNumbers _dialInNumbers;
        private MeetingDetails _meetingDetails;
        private MSentEmailRowViewModel _savedEmailSummary;
        private MSentEmail _savedEmail;
        /// <summary>
        /// IsProductUnavailable reads its Errors, and a null result or a null error list counts as
        /// no product error.
        /// </summary>
        private EmailValidationResult _emailValidationResult;
        private string _timezoneShortName;
        private bool _IsAdminBccEnabled;
        private bool _subjectHasInvalidDateFormat;
        private bool _bodyHasInvalidDateFormat;
        private bool _IsUserBccEnabled;
        private string _bccLabel;
        private string _bccEntry;
        private TextBox _bccTextBox;
        private List<VMBccInfo> _BCCAdminAddresses = new List<VMBccInfo>();
        private ObservableCollection<VMBccInfo> _BCCAddresses = new ObservableCollection<VMBccInfo>();
        private RelayCommand<VMBccInfo> _deleteCommand;
        private RelayCommand<bool?> _checkBccCommand;
        /// <summary>
        /// Backing flag for ShouldRaisePropertyChanged. The TemplateId and AccountEmail setters
        /// read it to decide whether to raise notifications.
        /// </summary>
        private bool _shouldRaisePropertyChanged;

        public event EventHandler<NewAlertsEventArgs> NewAlerts;

        public event EventHandler<EmailSaveCompletedEventArgs> EmailSaveCompleted;

        /// <summary>
        /// Builds the view model for one entry point. The steps only read metadata and the entry
        /// point's parameters, and the resulting BCC and meeting state is fixed for the life of the
        /// instance.
        /// </summary>
        public VMPreviewEmail(ApprovedEmailEntryModule entryPointModule)
        {
            // Resolved here because VMEmailValidationErrors reads straight through this
            // coordinator.
            NotificationCoordinator = CommonServiceLocator.ServiceLocator.Current.GetInstance<EmailSaveNotificationCoordinator>();
            _bccLabel = String.Empty;
            _bccEntry = String.Empty;
            _entryPointModule = entryPointModule;
            _SwitchEditModeCommand = new RelayCommand(SwitchEditMode);
            _SendEmailCommand = new RelayCommand(async () => await SendEmailAsync());
            _scheduleCommand = new RelayCommand<FrameworkElement>(ScheduleEmail);
            // By default add all validation checks.
            _validationChecks = new List<Func<List<EmailPageAlert>>>
            {
                ValidateSubject,
                ValidateMinimum,
                ValidateCustomText,
                () => ValidateCustomContentRequired(Account),
                ValidateAccounts,
                ValidateMaxEmailAccounts,
                ValidateAdminEmail,
                ValidateClmLinksTemplateProductDetailGroup,
                ValidateDateTimeFormatTokens
            };
            // Admin BCC is on whenever the approved document object defines a bcc__v field. This
            // flag alone does not depend on the entry point.
            if (_metadataProvider.GetFieldDefn("approved_document__v", "bcc__v", false) != null)
            {
                _IsAdminBccEnabled = true;
            }
            // User BCC needs three things: a creatable bcc__v on the sent email object, a known
            // entry point, and the field on the view layout for the record type derived from that
            // entry point. Only then is the label taken from the field definition.
            MField bccField = _metadataProvider.GetFieldDefn("sent_email__v", "bcc__v", false);
            if (bccField?.Creatable == true && _entryPointModule != null)
            {
                string recordTypeName = ApprovedEmailUtils.GetSendEmailRecordType(_entryPointModule.EntryPoint);
                if (_metadataProvider.IsFieldOnViewLayout("sent_email__v", recordTypeName, "bcc__v"))
                {
                    _IsUserBccEnabled = true;
                    BccLabel = bccField.Label;
                }
            }
            // Computed once from the current UTC time at construction, so the short name does not
            // follow a daylight-saving change made while the view model lives.
            TimeZoneShortName = LocalizationUtils.TimeZoneShortName(DateTime.UtcNow);
            // Only the remote meeting entry point carries a call report in Param1. Any other
            // object there fails the cast and leaves meeting details unset.
            if (_entryPointModule?.EntryPoint == ApprovedEmailEntryPoint.RemoteMeeting)
            {
                var callReport = _entryPointModule?.Param1 as VMCallReport;
                if (callReport?.RemoteMeetingVM != null)
                {
                    // Dial-in numbers are stored as JSON text and are deserialized only when
                    // present, so an empty value leaves _dialInNumbers null.
                    if (!string.IsNullOrEmpty(callReport.RemoteMeetingVM.RemoteMeeting.dial_in_numbers__v))
                    {
                        _dialInNumbers = Newtonsoft.Json.JsonConvert.DeserializeObject<GlobalDialInNumbers>(callReport.RemoteMeetingVM.RemoteMeeting.dial_in_numbers__v);
                    }
                    // Copies the password, join token and meeting id from the remote meeting
                    // record, with the join token passed through RemoteMeetingUtils first.
                    _meetingDetails = new MeetingDetails()
                    {
                        MeetingPass = callReport.RemoteMeetingVM.RemoteMeeting.meeting_password__v,
                        ZoomJoinToken = callReport.RemoteMeetingVM.RemoteMeetingUtils.Deobfuscate(callReport.RemoteMeetingVM.RemoteMeeting.zoom_join_token__v),
                        ZoomMeetingId = callReport.RemoteMeetingVM.RemoteMeeting.meeting_id__v
                    };
                }
            }
            // Flattens the collection-change stream of whichever collection is current and raises
            // ShowAddDocument on the main thread. The subscription is registered for disposal with
            // the view model.
            AddRxDisposable(this.WhenAnyValue(x => x._SelectedFragments)
                .ObserveOn(RxApp.MainThreadScheduler)
                .SelectMany(x => x.ObserveCollectionChanges()).Subscribe(_ => OnPropertyChanged(nameof(ShowAddDocument)))
            );
        }

        /// <summary>
        /// The setter does not compare with the old value, so every assignment re-raises all the
        /// mode-dependent flags listed below.
        /// </summary>
        public EmailComposerContext ComposerContext
        {
            get => _composerContext;
            private set
            {
                _composerContext = value;
                RaisePropertyChanged(nameof(ComposerContext));
                RaisePropertyChanged(nameof(IsCreateNew));
                RaisePropertyChanged(nameof(IsEditSaved));
                RaisePropertyChanged(nameof(IsViewSaved));
                RaisePropertyChanged(nameof(CanEditEmail));
                RaisePropertyChanged(nameof(IsReadonly));
                RaisePropertyChanged(nameof(IsDiscardEmailVisible));
                RaisePropertyChanged(nameof(IsSaveAsDraftAvailable));
            }
        }

        public bool IsCreateNew => ComposerContext == EmailComposerContext.CreateNew;

        public bool IsEditSaved => ComposerContext == EmailComposerContext.EditSaved;

        public bool IsViewSaved => ComposerContext == EmailComposerContext.ViewSaved;

        /// <summary>
        /// Only new and edit-saved emails are editable, so ViewSaved makes the composer read-only.
        /// </summary>
        public bool CanEditEmail => ComposerContext == EmailComposerContext.CreateNew || ComposerContext == EmailComposerContext.EditSaved;

        public bool IsReadonly => !CanEditEmail;

        public MSentEmailRowViewModel SavedEmailSummary
        {
            get => _savedEmailSummary;
            set
            {
                _savedEmailSummary = value;
                RaisePropertyChanged(nameof(SavedEmailSummary));
                RaisePropertyChanged(nameof(IsEditVisible));
                RaisePropertyChanged(nameof(ViewDetailsLabel));
            }
        }

        public MSentEmail SavedEmail => _savedEmail;

        /// <summary>
        /// With no saved summary, as when creating a new email, these flags read as false.
        /// </summary>
        public bool IsScheduled => SavedEmailSummary?.IsScheduled ?? false;
        public bool IsDraft => SavedEmailSummary?.IsDraft ?? false;

        public bool IsTemplateUnavailable =>
            SavedEmailSummary?.IsTemplateUnavailable ?? false;

        public bool IsTemplateExpired =>
            SavedEmailSummary?.IsTemplateExpired ?? false;

        public bool IsProductUnavailable =>
            _emailValidationResult?.Errors?.Contains(EmailValidationErrorCode.ProductOrDetailGroupNotInMySetup) ?? false;

        /// <summary>
        /// True when no account is set, or when the account name is the localized
        /// unavailable-account text itself.
        /// </summary>
        public bool IsUnavailableAccount => Account == null || AccountName == UnavailableAccountLabel;

        /// <summary>
        /// When the saved summary skips the template check, only an unavailable template or product
        /// gives a label, and expiry is ignored. When it checks the template, labels show only if
        /// no newer version exists, and unavailability wins over expiry. For example, with the
        /// check on, no newer version, expired true and both unavailable flags false, the result is
        /// the expired label. A null summary fails both tests and yields an empty string.
        /// </summary>
        public string TemplateErrorLabel
        {
            get
            {
                if (SavedEmailSummary?.ShouldCheckTemplate == false && (IsTemplateUnavailable || IsProductUnavailable))
                {
                    return TemplateUnavailableLabel;
                }

                if (SavedEmailSummary?.ShouldCheckTemplate == true &&
                    SavedEmailSummary?.IsNewerTemplateVersionAvailable == false)
                {
                    if (IsTemplateUnavailable || IsProductUnavailable)
                    {
                        return TemplateUnavailableLabel;
                    }

                    if (IsTemplateExpired)
                    {
                        return TemplateExpiredLabel;
                    }
                }

                return string.Empty;
            }
        }

        public string UnavailableAccountLabel =>
            MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_UNAVAILABLE_ACCOUNT,
                MessageCatalogConstants.MSG_CAT_COMMON, "Unavailable Account");

        public string TemplateExpiredLabel =>
            MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_EMAIL_TEMPLATE_EXPIRED,
                MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Email template expired");

        public string TemplateUnavailableLabel =>
            MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_EMAIL_TEMPLATE_UNAVAILABLE,
                MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Email template unavailable");

        /// <summary>
        /// Uses the same conditions as TemplateErrorLabel, so it is true exactly when that label is
        /// non-empty. The two must be changed together.
        /// </summary>
        public bool IsTemplateErrorVisible => (SavedEmailSummary?.ShouldCheckTemplate == false && (IsTemplateUnavailable || IsProductUnavailable)) ||
                                              (SavedEmailSummary?.ShouldCheckTemplate == true &&
                                               SavedEmailSummary?.IsNewerTemplateVersionAvailable == false &&
                                               (IsTemplateUnavailable || IsTemplateExpired || IsProductUnavailable));

        public string ViewDetailsLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_VIEW_DETAILS,
            MessageCatalogConstants.MSG_CAT_COMMON, "View Details");

        /// <summary>
        /// Details apply only to saved emails that are already sent, while Edit is offered only for
        /// saved scheduled emails or drafts.
        /// </summary>
        public bool IsViewDetailsVisible => IsViewSaved && !IsScheduled && !IsDraft;

        public bool IsEditVisible => IsViewSaved && (IsScheduled || IsDraft);

        public string TimeZoneShortName
        {
            get => _timezoneShortName ?? string.Empty;
            private set => _timezoneShortName = value;
        }

        public EmailSaveNotificationCoordinator NotificationCoordinator { get; }
        public VMEmailValidationErrors VMEmailValidationErrors =>
            NotificationCoordinator.VMEmailValidationErrors;

        #region BCC

        /// <summary>
        /// The BCC area is enabled when either the admin-defined or the user-editable BCC field
        /// exists.
        /// </summary>
        public bool IsBccEnabled => _IsAdminBccEnabled || _IsUserBccEnabled;
        public bool IsUserBccEnabled => _IsUserBccEnabled;

        /// <summary>
        /// Always visible while composing. When viewing a saved email, it shows only if at least
        /// one BCC address exists.
        /// </summary>
        public bool IsBccVisible => !IsViewSaved || BCCAddresses?.Any() == true;

        public string BccLabel
        {
            get => _bccLabel;
            set
            {
                _bccLabel = value;
                RaisePropertyChanged(nameof(BccLabel));
            }
        }

        /// <summary>
        /// Only a changed value is stored and processed. A trailing comma commits the entry as an
        /// address on the UI thread and skips the length check.
        /// </summary>
        public string BccEntry
        {
            get => _bccEntry;
            set
            {
                if (_bccEntry != value)
                {
                    _bccEntry = value;

                    RaisePropertyChanged(nameof(BccEntry));

                    if (!string.IsNullOrEmpty(_bccEntry) && _bccEntry.EndsWith(","))
                    {
                        ThreadingUtil.ForceOnUI(CreateBcc);
                    }
                    else
                    {
                        /// Character limit for the BCC field is 255.
                        /// The below logic takes into account the display info length, the number of addresses, and the trimmed input text.
                        var newLength = BCCAddresses.Sum(x => x.DisplayInfo.Length) + BCCAddresses.Count + BccEntry.Trim().Length;
                        if (newLength > 255)
                        {
                            // Queued on the UI thread to cut the entry back. _refocusBCC is set so
                            // focus can return to the BCC box after the warning popup.
                            ThreadingUtil.ForceOnUILow(TrimBccEntry);
                            var warningStr = MessageManager.getMessageCatalogWithDefault(
                                    MessageCatalogConstants.MSG_APPROVEDEMAIL_BCC_CHARACTER_LIMIT_REACHED_MESSAGE,
                                    MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Character limit reached for Bcc recipients.");
                            _refocusBCC = true;
                            ShowPopupWarning(warningStr);
                        }
                    }
                }
            }
        }

        public TextBox BccTextBox
        {
            get => _bccTextBox;
            set
            {
                if (_bccTextBox != value)
                {
                    _bccTextBox = value;
                    RaisePropertyChanged(nameof(BccTextBox));
                }
            }
        }

        public ObservableCollection<VMBccInfo> BCCAddresses => _BCCAddresses;

        /// <summary>
        /// Created on first access and reused afterwards. CheckBccCommand below follows the same
        /// pattern.
        /// </summary>
        public RelayCommand<VMBccInfo> DeleteCommand
        {
            get
            {
                if (_deleteCommand == null)
                {
                    _deleteCommand = new RelayCommand<VMBccInfo>(DeleteBccItem);
                }
                return _deleteCommand;
            }
        }

        public RelayCommand<bool?> CheckBccCommand
        {
            get
            {
                if (_checkBccCommand == null)
                {
                    _checkBccCommand = new RelayCommand<bool?>(CheckBcc);
                }

                return _checkBccCommand;
            }
        }

        #endregion

        /// <summary>
        /// Setting true re-raises the template, preview and add-document properties and runs
        /// validation. Setting false only stores the flag and suppresses later notifications from
        /// TemplateId and AccountEmail.
        /// </summary>
        public bool ShouldRaisePropertyChanged
        {
            get => _shouldRaisePropertyChanged;
            set
            {
                _shouldRaisePropertyChanged = value;
                if (_shouldRaisePropertyChanged)
                {
                    RaisePropertyChanged(nameof(TemplateId));
                    RaisePropertyChanged(nameof(FormattedEmail));
                    RaisePropertyChanged(nameof(IsPreviewMode));
                    RaisePropertyChanged(nameof(PreviewLabel));
                    RaisePropertyChanged(nameof(PreviewGlyph));
                    RaisePropertyChanged(nameof(ShowAddDocument));
                    RunValidation();
                }
            }
        }


        public string InputHtmlContent { get; set; }
        public RelayCommand SwitchEditModeCommand => _SwitchEditModeCommand;
        public RelayCommand SendEmailCommand => _SendEmailCommand;

        private RelayCommand _SwitchEditModeCommand;
        private RelayCommand _SendEmailCommand;
        private RelayCommand _saveAsDraftCommand;
        private RelayCommand _discardEmailCommand;
        private RelayCommand<FrameworkElement> _scheduleCommand;
        private RelayCommand _unscheduleCommand;
        private DateTime? _ScheduledTime;
        /// <summary>
        /// Save-as-draft, discard and unschedule commands are created lazily on first access. The
        /// schedule command is created in the constructor.
        /// </summary>
        public RelayCommand SaveAsDraftCommand => _saveAsDraftCommand ?? (_saveAsDraftCommand = new RelayCommand(async () => await SaveAsDraftAsync()));

        public RelayCommand DiscardEmailCommand =>
            _discardEmailCommand ?? (_discardEmailCommand = new RelayCommand(DiscardEmail));

        public RelayCommand<FrameworkElement> ScheduleCommmand => _scheduleCommand;

        public RelayCommand UnscheduleCommand =>
            _unscheduleCommand ?? (_unscheduleCommand = new RelayCommand(async () => await UnscheduleEmail()));

        public bool IsDiscardEmailVisible => ComposerContext == EmailComposerContext.EditSaved;

        /// <summary>
        /// A changed time also refreshes ScheduledLabel, which is computed from it.
        /// </summary>
        public DateTime? ScheduledTime
        {
            get => _ScheduledTime;
            set
            {
                if (_ScheduledTime != value)
                {
                    _ScheduledTime = value;
                    RaisePropertyChanged(nameof(ScheduledTime));
                    RaisePropertyChanged(nameof(ScheduledLabel));
                }
            }
        }

        /// <summary>
        /// Formats the scheduled time as a relative date plus a time into ScheduledForLabel, and is
        /// empty when no time is set.
        /// </summary>
        public string ScheduledLabel
        {
            get
            {
                if (_ScheduledTime.HasValue)
                {
                    string date = LocalizationUtils.FormatRelativeDateTime(_ScheduledTime, true);
                    string time = LocalizationUtils.TimeToString(_ScheduledTime.Value);
                    // 'Scheduled for': e.g. Friday 3:00PM
                    return String.Format(ScheduledForLabel, date, time);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Calls IsScheduledDateAvailable on every read. No change notification is raised for it in
        /// the code shown.
        /// </summary>
        public bool SchedulingAvailable => IsScheduledDateAvailable();

        #region Preview
        private string _templateId;

        /// <summary>
        /// Returns one of two glyph characters depending on whether preview mode is on.
        /// </summary>
        public char PreviewGlyph
        {
            get
            {
                if (_IsPreviewMode)
                {
                    return '\uE104';
                }
                else
                {
                    return '\uE12E';
                }
            }
        }

        /// <summary>
        /// Every assignment reloads the template through GetTemplateDocument, even when the id is
        /// unchanged. The notification is raised only while the gate flag is on.
        /// </summary>
        public string TemplateId
        {
            get => _templateId;
            set
            {
                _templateId = value;
                if (_shouldRaisePropertyChanged)
                {
                    RaisePropertyChanged(nameof(TemplateId));
                }

                GetTemplateDocument();
            }
        }

        private List<string> _preSelectedFragmentIds;

        public List<string> PreSelectedFragmentIds
        {
            get => _preSelectedFragmentIds;
            set => _preSelectedFragmentIds = value;
        }

        private string _selectedEmail;

        /// <summary>
        /// Changing the account email affects FormattedEmail, which is raised only while the gate
        /// flag is on.
        /// </summary>
        public string AccountEmail
        {
            get => _selectedEmail;
            set
            {
                _selectedEmail = value;
                if (_shouldRaisePropertyChanged)
                {
                    RaisePropertyChanged(nameof(FormattedEmail));
                }
            }
        }

        private JObject _ExistingConfig = null;
        private SubjectStyle _SubjectStyle = SubjectStyle.Default;
        private ObservableCollection<VMSubjectInfo> _subjectList = new ObservableCollection<VMSubjectInfo>();
        private bool _IsPreviewMode;
        private bool _hasEmailFragTag;
        private string _accountName;
        private MAccount _account;
        private VMSubjectInfo _selectedSubject = new VMSubjectInfo();
        private int _subjectMaxLength;
        private ObservableCollection<EmailPageAlert> _errorMessages =
            new ObservableCollection<EmailPageAlert>();

        #endregion


        #region RequiredFields

        private bool _showFragmentsOpen = false;
        private Dictionary<string, string> _PrevFilters = new Dictionary<string, string>();
        private EmailComposerContext _composerContext;
        private bool _isBccEmailValid = true;
        private ObservableCollection<EmailPageAlert> _RequiredFieldAlerts = new ObservableCollection<EmailPageAlert>();
        private string _RequiredFieldsError = "";
        private List<MProduct> _assocProducts = new List<MProduct>();

        #endregion
        private Dictionary<string, HashSet<string>> _dateFmtDictionary = new Dictionary<string, HashSet<string>>();
        private HashSet<string> _urlLanguages = new HashSet<string>();
        private HashSet<string> _phoneLanguages = new HashSet<string>();
        private Flyout _flyDatePicker;
        private MAccount _currentConfigAccount = null;

        /// <summary>
        /// Query parameter names, plus the transaction type value used for TortenexContent links.
        /// </summary>
        private const string _queryParamSentEmailId = "sentEmailId";
        private const string _queryParamSentMessageId = "sentMessageId";
        private const string _queryParamKey = "k";
        private const string _queryParamExpiration = "expiration";
        private const string _queryParamContentUrl = "contentUrl";
        private const string _queryParamTransactionType = "transactionType";
        private const string _queryParamTransactionType_TortenexContent = "TortenexContent";

        Regex _restrictedWords;
        private List<EmailPageAlert> _AccountErrors = new List<EmailPageAlert>();

        private List<string> _validEmailAccounts = new List<string>();
        #region WebView2
        private WebView2 _webviewer;
        private string _html;
        private string _javascriptLib = "";
        private string _reorderIcon = "";
        private string _removeIcon = "";
        private bool _cancelWebViewNavigation = true;
        private bool _isWebViewInitializing = false;
        private bool _pendingLoadUserTextValues = false;
        /// <summary>
        /// Per-key lists of custom input type and value pairs for the custom inputs on the web
        /// page. The following dictionaries hold per-key lists of validity, required flags and
        /// picklist sources.
        /// </summary>
        private Dictionary<string, List<(CustomInputType InputType, string Value)>> _customInputData = new Dictionary<string, List<(CustomInputType InputType, string Value)>>();
        private Dictionary<string, List<bool>> _customInputValid = new Dictionary<string, List<bool>>();
        private Dictionary<string, List<bool>> _customInputRequired = new Dictionary<string, List<bool>>();
        private Dictionary<string, List<List<string>>> _customPicklistSources = new Dictionary<string, List<List<string>>>();
        #endregion
        /// <summary>
        /// Field initializers run before the constructor body, so this provider is ready for the
        /// BCC metadata checks made there.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private readonly EmailValidator _emailValidator = new EmailValidator();
        private readonly EmailValidationDialogService _dialogService = new EmailValidationDialogService();

        /// <summary>
        /// Set when the BCC character limit is reached, so that focus can be returned to the BCC
        /// field.
        /// </summary>
        private bool _refocusBCC;

        ObservableCollection<RecipientInfo> _emailRecipientList = new ObservableCollection<RecipientInfo>();
        private bool _isSingleUnavailableRecipient = false;
    }
}
