/*
 * Handles recipient switching, saved-subject restoration and a few lookup helpers for the email
 * preview view model. A recipient change arrives through the command, the RecipientInfo overload
 * or the account-list overload, and each ends in the (accountId, accountEmail, emailId) overload.
 * That overload sets the current account and address. In saved edit or view modes it reloads the
 * sent-email row and its config, then marks the matching recipient, revalidates, re-renders the
 * HTML and reloads alerts. LoadSubject restores a saved subject from a JSON config, matching
 * picklist templates after evaluating their embedded tokens. SQL text is built by interpolating
 * values quoted through EscapeSqlValue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Management;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using DynamicData.Binding;
using Microsoft.UI.Xaml;
using Metadata.SeltaVo.Metadata.VaultObject;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using SeltaVo;
using SeltaVo.Model;
using SeltaVo.Network;
using SeltaVo.Repository;
using SeltaVo.Services;
using SeltaVo.Settings;
using SeltaVo.SQLiteEngine;
using SeltaVo.Utils;
using SeltaVo.Validation;
using SeltaVo.ViewModel.Call;
using SeltaVo.Data;
using SeltaVo.View.Controls.Email;
using SeltaVo.View.Email;

namespace SeltaVo.ViewModel.Email
{
    public partial class VMPreviewEmail : TortenexObservableObject
    {
        /// <summary>
        /// Matches {{Command}} tokens with an optional parenthesised MaxLength,
        /// MaxLength|DefaultText or DefaultText, or a bracketed Expressions group, followed by any
        /// colon-prefixed Special parts; IgnorePatternWhitespace makes the pattern's line breaks
        /// and indentation insignificant.
        /// </summary>
        private static readonly Regex _commandParser = new Regex(@"(\{\{
                      (?<Command>[^\(\[:\s]*?)
                          ((\(((?<MaxLength>\d*?)|((?<MaxLength>\d*?)\|(?<DefaultText>.*?))|(?<DefaultText>.*?))\))|(\[((?<Expressions>(.*?)))\])?)?
                          (:(?<Special>[^\s]*?))*?
                      \}\})",
            RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);

        // Embedded content tokens use ## barrier syntax:  ##Command(args)##
        // Args may be empty (##AccountBrand##).
        private static readonly Regex _embeddedTokenRegex = new Regex(
            @"##(?<Command>[^\(\[\s#]+)(\((?<Args>.*?)\))?##",
            RegexOptions.Singleline);

        // Matches the red error span written into content for a failed token.
        private static readonly Regex _errorSpanRegex = new Regex(
            @"<span style=""color:red;"">(.+?)</span>",
            RegexOptions.Compiled | RegexOptions.Singleline);

        public List<ShortLinkResult> ClmPresentationShortLinks { get; set; }

        private static bool? _isTerrAvail = null;
        private static bool? _isSchedDateAvail = null;

        private static readonly string _sqlNullSentinel = "\0NULL";
        /// <summary>
        /// Matches one single-quoted SQL literal with doubled quotes treated as escaped quotes, so
        /// 'O''Brien' is a single match.
        /// </summary>
        private static readonly Regex _sqlStringLiteralRegex = new Regex(@"'(?:''|[^'])*'");

        /// <summary>
        /// Returns early when the config is null, has no Subject, or the subject is blank.
        /// Token-input subjects that already hold tokens are also left as they are.
        /// </summary>
        private void LoadSubject(JObject config)
        {
            if (config == null || !config.TryGetValue("Subject", out JToken subjectToken))
                return;

            string subject = subjectToken?.ToString();
            if (string.IsNullOrWhiteSpace(subject))
                return;
            if (SubjectStyle == SubjectStyle.TokenInput && _SubjectTokens.Count > 0)
                return;

            // The picklist path assigns the _selectedSubject backing field rather than the
            // SelectedSubject property.
            if (SubjectStyle == SubjectStyle.PickList)
            {
                // Picklist path: try to match the saved subject against existing templates.
                _selectedSubject = SubjectList.FirstOrDefault(x => x.FormattedValue == subject);
                // The fallback order is an exact FormattedValue match, then a template whose
                // evaluated text matches, then the first item; an empty SubjectList leaves it
                // null.
                if (_selectedSubject == null)
                    _selectedSubject = FindMatchingSubjectTemplate(subject, SubjectList) ?? SubjectList.FirstOrDefault();
            }
            else
            {
                // Freetext path: use the saved subject verbatim.
                SelectedSubject.BaseValue = subject;
            }
        }

        /// <summary>
        /// Returns the first subject whose BaseValue, after ##Command(args)## tokens are replaced
        /// by replaceEmbeddedTokensForSave, equals the saved value trimmed and case-insensitively.
        /// A template that evaluates to "hello" matches a saved "Hello ". Returns null for an empty
        /// saved value or a null list.
        /// </summary>
        private VMSubjectInfo FindMatchingSubjectTemplate(string savedValue, IEnumerable<VMSubjectInfo> subjects)
        {
            if (string.IsNullOrEmpty(savedValue) || subjects == null)
                return null;

            foreach (var subject in subjects)
            {
                // BaseValue must not be null, since Regex.Replace throws on null input.
                string normalized = _embeddedTokenRegex.Replace(subject.BaseValue, replaceEmbeddedTokensForSave);
                if (!string.IsNullOrEmpty(normalized) &&
                    normalized.Trim().Equals(savedValue.Trim(), StringComparison.OrdinalIgnoreCase))
                    return subject;
            }

            return null;
        }

        /// <summary>
        /// Because this is an expression-bodied property, each read creates a new RelayCommand
        /// instance.
        /// </summary>
        public RelayCommand<RecipientInfo> OnRecipientActionCommand => new RelayCommand<RecipientInfo>(async recipient => { await RecipientChanged(recipient); });
        public async Task RecipientChanged(RecipientInfo recipientInfo)
        {
            await RecipientChanged(recipientInfo.AccountId, recipientInfo.ToAddress, recipientInfo.SentEmailId);
        }

        public async Task RecipientChanged(IEnumerable<AccountEmailInfo> accounts, AccountEmailInfo account)
        {
            // EmailList is replaced with a copy of accounts before the null check, so a null
            // account still updates the list.
            EmailList = [.. accounts];
            if (account == null)
                return;
            var emailAccount = EmailList.FirstOrDefault(x => x.Account.id == account.Account.id);

            string emailId = null;
            // The per-recipient sent-email row is looked up only for a listed account outside
            // CreateNew. It is found by the saved email's group id plus the account, so
            // _savedEmail must be set here.
            if (emailAccount != null && ComposerContext != EmailComposerContext.CreateNew)
            {
                var db = ServiceLocator.Current.GetInstance<IDataBaseService>();
                var sql = $@"SELECT * FROM sent_email__v
                               WHERE email_group_id__v = '{EscapeSqlValue(_savedEmail.email_group_id__v)}'
                               AND account__v = '{EscapeSqlValue(account.Account.id)}'";
                // If several rows match, only the first one's id is used.
                var sentEmail = db.Query<MSentEmail>(db.MainDbConn, sql).FirstOrDefault();
                emailId = sentEmail?.id;
            }

            await RecipientChanged(account.Account.id, account.SelectedEmail?.Email, emailId);
        }

        public async Task RecipientChanged(string accountId, string accountEmail, string emailId)
        {
            // An accountId missing from EmailList leaves Account null, and the name comes from the
            // message catalog with "Unavailable Account" as default.
            var emailAccount = EmailList.FirstOrDefault(x => x.Account.id == accountId);

            this.Account = emailAccount?.Account;
            this.AccountEmail = accountEmail;
            AccountName = emailAccount == null ? MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_UNAVAILABLE_ACCOUNT, MessageCatalogConstants.MSG_CAT_COMMON, "Unavailable Account"): emailAccount.Account.formatted_name__v;
            // This is raised explicitly so bindings re-read IsUnavailableAccount after the
            // assignments above.
            RaisePropertyChanged(nameof(IsUnavailableAccount));

            // Reload the email to get updated snapshot values
            if (!string.IsNullOrEmpty(emailId))
            {
                // The sent email and its config are only reloaded in saved edit or view modes; in
                // other modes emailId is ignored.
                if (IsEditSaved || IsViewSaved)
                {
                    var email = GetSentEmail(emailId).FirstOrDefault();
                    if (email != null)
                    {
                        ExistingConfig = await LoadEmailConfigAsync(email.id, email.email_config_values__v, email.email_config_values_file__v);
                        // Rebuilds the summary from the fresh row but carries over the template
                        // name, document status, account name and labels from the previous
                        // summary, so SavedEmailSummary must already exist.
                        SavedEmailSummary = new MSentEmailRowViewModel(
                            ToDto(email, SavedEmailSummary.TemplateName, SavedEmailSummary.ApprovedDocumentStatus, SavedEmailSummary.AccountFormattedName),
                            SavedEmailSummary.CampaignManagerFieldEmailObjectTypeId,
                            SavedEmailSummary.CampaignLabel,
                            SavedEmailSummary.CampaignObjectTypeId,
                            SavedEmailSummary.RecommendedLabel,
                            SavedEmailSummary.BouncedLabel,
                            SavedEmailSummary.FailedLabel,
                            SavedEmailSummary.RejectedLabel,
                            SavedEmailSummary.TemplateExpiredLabel,
                            SavedEmailSummary.TemplateUnavailableLabel,
                            SavedEmailSummary.NoSubjectLabel,
                            SavedEmailSummary.Recipients);
                    }
                    else
                    {
                        // No matching row clears ExistingConfig instead of keeping the previous
                        // recipient's config.
                        ExistingConfig = null;
                    }
                }
            }

            // Update recipient selection UI
            foreach (var recipient in EmailRecipientList)
            {
                // Every recipient with this AccountId is marked selected and all others cleared.
                // An unknown id leaves none selected.
                recipient.IsSelected = recipient.AccountId == accountId;
            }
            // Validation, HTML rendering and alerts run last, after Account, AccountEmail and
            // ExistingConfig reflect the new recipient.
            RunValidation();
            UpdateHtml();
            LoadEmailAlerts();
        }
        public ObservableCollection<RecipientInfo> EmailRecipientList
        {
            get => _emailRecipientList;
            set
            {
                // Notification is raised only when a different collection instance is assigned;
                // item changes inside the collection do not pass through here.
                if (_emailRecipientList != value)
                {
                    _emailRecipientList = value;
                    OnPropertyChanged(nameof(EmailRecipientList));
                }
            }
        }

        public bool IsSingleUnavailableRecipient
        {
            get => _isSingleUnavailableRecipient;
            set
            {
                // This always notifies, even for an unchanged value, and also notifies
                // IsEditButtonVisible, which depends on this flag.
                _isSingleUnavailableRecipient = value;
                OnPropertyChanged(nameof(IsSingleUnavailableRecipient));
                OnPropertyChanged(nameof(IsEditButtonVisible));
            }
        }
        public bool IsEditButtonVisible => IsPreviewMode && !IsSingleUnavailableRecipient && !IsTemplateErrorVisible;

        /// <summary>
        /// Filters the selected fragments down to CLM presentation fragments.
        /// </summary>
        public IEnumerable<EmailClmPresentationFragmentSummary> ClmLinksFragments => _SelectedFragments.OfType<EmailClmPresentationFragmentSummary>();

        /// <summary>
        /// Flattens all key messages of fragments that carry ShortLinkInfo; each read builds a new
        /// list.
        /// </summary>
        public IList<LogicalKeyMessage> ClmLinksKeyMessages =>
            ClmLinksFragments.Where(x => x.ShortLinkInfo != null)
            .SelectMany(x => x.ShortLinkInfo.AllKeyMessages)
            .ToList();

        /// <summary>
        /// Collects distinct non-blank segments using the default case-sensitive comparer: segments
        /// "A", "A" and " " yield {"A"}.
        /// </summary>
        public HashSet<string> ClmLinksSegments =>
            ClmLinksFragments.Where(x => x.ShortLinkInfo != null)
                .SelectMany(x => x.ShortLinkInfo.AllKeyMessages.Select(a => a.Segment).Where(b => !string.IsNullOrWhiteSpace(b)))
                .ToHashSet();

        private string ClmWebLinksConfigKey => "clmWebLinks";
        private string PreprocessDataConfigKey => "preprocessData";
        private string MixedFragmentIdsConfigKey => "mixedFragmentIds";
        private string PresentationIdsConfigKey => "presentationIds";

        /// <summary>
        /// Matches either the server id or the mobile id. A null emailId interpolates as an empty
        /// string, so the query compares against ''.
        /// </summary>
        private List<MSentEmail> GetSentEmail(string emailId)
        {
            var ed = ServiceLocator.Current.GetInstance<IDataBaseService>();
            string sql = $@"SELECT * FROM sent_email__v
                        WHERE id = '{EscapeSqlValue(emailId)}' OR
                              mobile_id__v = '{EscapeSqlValue(emailId)}'";
            return [.. ed.Query<MSentEmail>(ed.MainDbConn, sql)];
        }

        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal: O'Brien becomes O''Brien, and
        /// null stays null.
        /// </summary>
        private static string EscapeSqlValue(string value) => value?.Replace("'", "''");

        /// <summary>
        /// Outside the Email entry point this returns the module's SObjId, or null without a
        /// module. From the Email entry point it reads the reference field of the saved (or
        /// re-fetched) sent email. It returns an empty string when the email's object type is not
        /// one of the allowed API names, and null when the field value is not a string.
        /// </summary>
        private string ResolveEntryPointSobjId(string sentEmailReferenceField, params string[] validObjectTypeApiNames)
        {
            if (_entryPointModule?.EntryPoint != ApprovedEmailEntryPoint.Email)
                return _entryPointModule?.SObjId;

            var email = _savedEmail ?? GetSentEmail(SavedEmailSummary?.id).FirstOrDefault();
            string objectType = _metadataProvider.GetObjectTypeApiNameById(email?.object_type__v, "sent_email__v");
            if (!validObjectTypeApiNames.Contains(objectType))
                return string.Empty;

            return email?.GetValue(sentEmailReferenceField) as string;
        }

        /// <summary>
        /// Copies the sent-email columns and adds the display-only template name, document status
        /// and account name.
        /// </summary>
        private static SentEmailRowDto ToDto(MSentEmail email, string templateName,
                                      string approvedDocumentStatus, string accountFormattedName) =>
            new SentEmailRowDto
            {
                id = email.id,
                subject__v = email.subject__v,
                account__v = email.account__v,
                account_email__v = email.account_email__v,
                sent_email_status__v = email.sent_email_status__v,
                email_sent_date__v = email.email_sent_date__v,
                capture_datetime__v = email.capture_datetime__v,
                object_type__v = email.object_type__v,
                approved_email_template__v = email.approved_email_template__v,
                TemplateName = templateName,
                ApprovedDocumentStatus = approvedDocumentStatus,
                email_config_values__v = email.email_config_values__v,
                email_config_values_file__v = email.email_config_values_file__v,
                scheduled_send_datetime__v = email.scheduled_send_datetime__v,
                email_group_id__v = email.email_group_id__v,
                AccountFormattedName = accountFormattedName
            };

        private class MeetingDetails
        {
            public string MeetingPass { get; set; }
            public string ZoomJoinToken { get; set; }
            public string ZoomMeetingId { get; set; }
        }

        /// <summary>
        /// The caller cannot await SendEmailAsync through this method.
        /// </summary>
        private async void OnSendEmail()
        {
            await SendEmailAsync();
        }
        private List<EmailPageAlert> GetCustomContentRequiredAlerts()
        {
            // Checks required custom content against the currently selected account.
            return ValidateCustomContentRequired(this.Account);
        }
        private void OnSelectedFragmentsChanged(System.Reactive.EventPattern<System.Collections.Specialized.NotifyCollectionChangedEventArgs> a)
        {
            // The event arguments are ignored; any change to the selected fragments re-notifies
            // ShowAddDocument.
            OnPropertyChanged(nameof(this.ShowAddDocument));
        }

        private bool IsSelectedAccountEntity(SeltaVo.ViewModel.Call.VMCallEntity x)
        {
            // True only for an account entity whose MAccount id equals the selected Account's id.
            // It is false when no account is selected or the entity is not an MAccount.
            if (x.IsAccount && this.Account != null)
            {
                var acctEntity = x.Entity as MAccount;
                if (acctEntity != null)
                {
                    return acctEntity.id == this.Account.id;
                }
            }
            return false;
        }
    }
}
