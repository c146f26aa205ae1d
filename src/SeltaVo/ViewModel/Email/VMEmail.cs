/*
 * Lists the current user's sent, scheduled and draft email records, read from the local database
 * with SQL, as row view models for one active list. Each mode's collection is built once and
 * cached in its own field. A mode change swaps `EmailItems` to that cached collection and restores
 * the last selection stored in `EmailTabSessionData`. `LoadAllData` must run first, because the
 * mode switch only shows collections that already exist. Scheduled and draft rows are grouped by
 * email group id into one row with many recipients. Sent rows map one record to one row.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Logging;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.ViewModels.Core;

namespace SeltaVo.ViewModel.Email;

public class VMEmail : ViewModelBase
{
    #region Fields

    private Tortenex.CrmDesktop.Common.Interfaces.Services.IMessageService _messageService;
    private IDataBaseService _dataBaseService;
    private Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider;
    /// <summary>
    /// Shared per-session state: the last selected mode, and the last selected email id for each
    /// mode, kept outside this view model.
    /// </summary>
    private EmailTabSessionData _emailTabSessionData;

    // Individual collections for each mode (lazy loaded)
    private ObservableCollection<MSentEmailRowViewModel>? _sentEmails;
    private ObservableCollection<MSentEmailRowViewModel>? _scheduledEmails;
    private ObservableCollection<MSentEmailRowViewModel>? _draftEmails;

    private MSentEmailRowViewModel? _selectedEmail;
    private EmailSelectorBarMode _selectedMode;
    private string _header;
    /// <summary>
    /// Null until `GetAiTemplateSqlFilter` first checks the metadata; after that it caches whether
    /// the AI-enabled template field exists.
    /// </summary>
    private bool? _hasAiEnabledTemplateField;

    /// <summary>
    /// Starts as an empty collection, so `IsListEmpty` is true before anything is loaded.
    /// </summary>
    private ObservableCollection<MSentEmailRowViewModel> _emailItems = new ObservableCollection<MSentEmailRowViewModel>();

    #endregion

    #region Localization

    /// <summary>
    /// Each label is looked up again on every read, with the last argument as the default text when
    /// the catalog has no entry.
    /// </summary>
    public string SentLabel => _messageService.GetMessageText(
        MessageCatalogConstants.MSG_COMMON_SENT,
        MessageCatalogConstants.MSG_CAT_COMMON,
        "Sent");
    public string ScheduledLabel => _messageService.GetMessageText(
        MessageCatalogConstants.MSG_APPROVEDEMAIL_SCHEDULED,
        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
        "Scheduled");
    public string DraftsLabel => _messageService.GetMessageText(
        MessageCatalogConstants.MSG_APPROVEDEMAIL_DRAFTS,
        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
        "Drafts");
    public string NoSentEmailsLabel => _messageService.GetMessageText(
        MessageCatalogConstants.MSG_APPROVEDEMAIL_NO_SENT_EMAILS,
        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
        "No sent emails");
    public string NoScheduledEmailsLabel => _messageService.GetMessageText(
        MessageCatalogConstants.MSG_APPROVEDEMAIL_NO_SCHEDULED_EMAILS,
        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
        "No scheduled emails");
    public string NoDraftEmailsLabel => _messageService.GetMessageText(
        MessageCatalogConstants.MSG_APPROVEDEMAIL_NO_DRAFTS,
        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
        "No drafts");
    public string RecommendedLabel => _messageService.GetMessageText(
        MessageCatalogConstants.MSG_APPROVEDEMAIL_RECOMMENDED,
        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
        "Recommended");
    /// <summary>
    /// The status and template labels below use `MessageManager` instead of `_messageService`, and
    /// also fall back to the given default text.
    /// </summary>
    public string BouncedLabel => MessageManager.getMessageCatalogWithDefault(
        MessageCatalogConstants.MSG_APPROVEDEMAIL_BOUNCED_SENT_EMAIL,
        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
        "Email bounced and did not successfully deliver to recipient's email server. Please update the email address.");
    public string FailedLabel => MessageManager.getMessageCatalogWithDefault(
        MessageCatalogConstants.MSG_APPROVEDEMAIL_FAILED_SENT_EMAIL,
        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
        "Email could not be sent due to either expired content or missing consent.");
    public string RejectedLabel => MessageManager.getMessageCatalogWithDefault(
        MessageCatalogConstants.MSG_APPROVEDEMAIL_REJECTED_SENT_EMAIL,
        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
        "Email was rejected during the review process.");
    public string TemplateExpiredLabel => MessageManager.getMessageCatalogWithDefault(
        MessageCatalogConstants.MSG_EMAIL_TEMPLATE_EXPIRED,
        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
        "Email template expired");
    public string TemplateUnavailableLabel => MessageManager.getMessageCatalogWithDefault(
        MessageCatalogConstants.MSG_EMAIL_TEMPLATE_UNAVAILABLE,
        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
        "Email template unavailable");
    public string UnavailableAccountLabel => MessageManager.getMessageCatalogWithDefault(
        MessageCatalogConstants.MSG_COMMON_UNAVAILABLE_ACCOUNT,
        MessageCatalogConstants.MSG_CAT_COMMON,
        "Unavailable Account");
    public string NoSubjectLabel => MessageManager.getMessageCatalogWithDefault(
        MessageCatalogConstants.MSG_APPROVEDEMAIL_NO_SUBJECT,
        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
        "(No Subject)");

    #endregion

    #region Properties

    // Active list. Each mode change just swaps this reference
    public ObservableCollection<MSentEmailRowViewModel> EmailItems
    {
        get => _emailItems;
        set
        {
            // `IsListEmpty` and `EmptyStateLabel` are computed from the list, so they are raised
            // by hand whenever the reference changes.
            this.RaiseAndSetIfChangedTS(ref _emailItems, value);
            this.RaisePropertyChangedTS(nameof(IsListEmpty));
            this.RaisePropertyChangedTS(nameof(EmptyStateLabel));
        }
    }

    // Selected row across all modes

    public MSentEmailRowViewModel? SelectedEmail
    {
        get => _selectedEmail;
        set
        {
            // Returning early keeps reselecting the same row from clearing and resetting its
            // `IsSelected` flag.
            if (_selectedEmail == value) return;
            if (_selectedEmail != null)
                _selectedEmail.IsSelected = false;
            this.RaiseAndSetIfChangedTS(ref _selectedEmail, value);
            if (_selectedEmail != null)
                _selectedEmail.IsSelected = true;

            // The id is stored only for a non-null selection, so clearing the selection keeps the
            // remembered id for that mode.
            if (_selectedEmail != null)
            {
                _emailTabSessionData.SetSelectedEmailId(SelectedMode, _selectedEmail?.id);
            }
        }
    }
    /// <summary>
    /// Reads 0 until the scheduled collection has been created.
    /// </summary>
    public int ScheduledEmailCount => _scheduledEmails?.Count ?? 0;

    // Scheduled is visible if the user has FLS on the scheduled send field
    public bool IsScheduledVisible => _metadataProvider.HasFieldsFLS(ApprovedDocumentsConstants.SENT_EMAIL_API_NAME, new[] { ApprovedDocumentsConstants.SCHEDULED_SEND_DATE_TIME_FIELD });

    /// <summary>
    /// Recomputed on every read.
    /// </summary>
    public bool IsDraftVisible => ApprovedEmailUtils.CheckSaveAsDraftAvailability();

    // Bottom bar selected state (Sent, Scheduled or Drafts)
    public EmailSelectorBarMode SelectedMode
    {
        get => _selectedMode;
        set
        {
            // Setting the same mode does nothing here, which is why `LoadAllData` calls
            // `OnSelectedModeChanged` itself in that case.
            if (_selectedMode == value)
            {
                return;
            }
            this.RaiseAndSetIfChangedTS(ref _selectedMode, value);
            OnSelectedModeChanged(_selectedMode);
        }
    }

    public string Header
    {
        get => _header;
        set
        {
            if (_header != value)
            {   
                _header = value;
                this.RaisePropertyChangedTS();
            }
        }
    }

    /// <summary>
    /// True when the list is null or has no rows.
    /// </summary>
    public bool IsListEmpty => EmailItems == null || EmailItems.Count == 0;

    /// <summary>
    /// An unknown mode gives an empty label.
    /// </summary>
    public string EmptyStateLabel => SelectedMode switch
    {
        EmailSelectorBarMode.Sent => NoSentEmailsLabel,
        EmailSelectorBarMode.Scheduled => NoScheduledEmailsLabel,
        EmailSelectorBarMode.Drafts => NoDraftEmailsLabel,
        _ => string.Empty
    };

    #endregion

    #region Events

    /// <summary>
    /// Raised after the selection is set by `RestoreSelection` or `RemoveEmailFromList`, even when
    /// the new selection is null.
    /// </summary>
    public event System.Action? SelectionRestored;

    #endregion

    #region Constructor

    /// <summary>
    /// All four services are resolved through the service locator, so they must be registered
    /// before this view model is built.
    /// </summary>
    public VMEmail()
    {
        _messageService = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Services.IMessageService>();
        _dataBaseService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataBaseService>();
        _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
        _emailTabSessionData = CommonServiceLocator.ServiceLocator.Current.GetInstance<EmailTabSessionData>();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Builds the shared SELECT with the approved-document join, which supplies `TemplateName` and
    /// `ApprovedDocumentStatus`; the WHERE and ORDER BY clauses are added by each caller.
    /// </summary>
    private string BuildSentEmailSelect(bool includeAccountFullName)
    {
        var columns = new List<string>
    {
        "se.id",
        "se.subject__v",
        "se.account__v",
        "se.account_email__v",
        "se.sent_email_status__v",
        "se.email_sent_date__v",
        "se.capture_datetime__v",
        "se.email_group_id__v",
        "se.object_type__v",
        "se.approved_email_template__v",
        "se.email_config_values__v",
        "se.email_config_values_file__v",
        "se.email_fragments__v",
        "ad.name__v AS TemplateName",
        "ad.approved_document_status__v AS ApprovedDocumentStatus"
    };

        // Index 7 places the scheduled column right after `capture_datetime__v`; the column is
        // only selected when the user can see that field.
        if (IsScheduledVisible)
        {
            columns.Insert(7, "se.scheduled_send_datetime__v");
        }

        string selectColumns = string.Join(",\n        ", columns);

        // The account join supplies `AccountFormattedName`, which the loaders use as the display
        // name; every caller in this class passes true.
        if (includeAccountFullName)
        {
            selectColumns += ", ac.formatted_name__v AS AccountFormattedName";

            return $@"
                        SELECT
                            {selectColumns}
                        FROM {ApprovedDocumentsConstants.SENT_EMAIL_API_NAME} se
                        LEFT JOIN {ApprovedDocumentsConstants.ACCOUNT_API_NAME} ac
                            ON ac.{ApprovedDocumentsConstants.ACCOUNT_ID_FIELD} = se.{ApprovedDocumentsConstants.ACCOUNT_FIELD}
                        LEFT JOIN {ApprovedDocumentsConstants.APPROVED_DOCUMENT_API_NAME} ad
                            ON ad.{ApprovedDocumentsConstants.ID_FIELD} = se.{ApprovedDocumentsConstants.APPROVED_EMAIL_TEMPLATE_FIELD}";
        }

        return $@"
                        SELECT
                            {selectColumns}
                        FROM {ApprovedDocumentsConstants.SENT_EMAIL_API_NAME} se
                        LEFT JOIN {ApprovedDocumentsConstants.APPROVED_DOCUMENT_API_NAME} ad
                            ON ad.{ApprovedDocumentsConstants.ID_FIELD} = se.{ApprovedDocumentsConstants.APPROVED_EMAIL_TEMPLATE_FIELD}";
    }

    /// <summary>
    /// Maps each sent record to its own row with a single recipient, without grouping, and caches
    /// the result in `_sentEmails`.
    /// </summary>
    public void LoadSentEmails()
    {
        if (_sentEmails == null)
        {
            var records = GetSentEmailRecords();
            // An empty or failed query is cached as an empty collection, so later calls do not
            // query again.
            if (records == null || !records.Any())
            {
                _sentEmails = new ObservableCollection<MSentEmailRowViewModel>();
                return;
            }

            // A blank account name shows as the unavailable-account label, for example when the
            // account row is not in the local database.
            _sentEmails = new ObservableCollection<MSentEmailRowViewModel>(
                records.Select(x => CreateRowVm(x, new List<RecipientInfo>
                {
                    new()
                {
                    AccountId = x.account__v,
                    SentEmailId = x.id,
                    ToAddress = x.account_email__v,
                    DisplayName = string.IsNullOrWhiteSpace(x.AccountFormattedName)
                        ? UnavailableAccountLabel
                        : x.AccountFormattedName
                }
                }))
            );
        }
    }
    /// <summary>
    /// Fills `targetCollection` with one row per email group. It is shared by the scheduled and
    /// draft loaders.
    /// </summary>
    private void LoadGroupedEmails(
     Func<IEnumerable<SentEmailRowDto>> fetchRecords,
     ObservableCollection<MSentEmailRowViewModel> targetCollection)
    {
        // A collection that already has rows is treated as loaded; an empty one is queried again
        // on the next call.
        if (targetCollection != null && targetCollection.Any())
        {
            return;
        }

        var records = fetchRecords.Invoke();
        if (records == null || !records.Any())
        {
            return;
        }
        // Records with no email group id are left out here, so every row built below stands for
        // one group.
        var groupedRecords = records
                            .Where(r => !string.IsNullOrEmpty(r.email_group_id__v))
                            .GroupBy(r => r.email_group_id__v ?? r.id);
        foreach (var group in groupedRecords)
        {
            // Recipients are sorted by display name in the current culture. For example, records
            // for Baker and Adams give the order Adams, Baker.
            var orderedRecords = group
                .Select(x => new
                {
                    Item = x,
                    DisplayName = string.IsNullOrWhiteSpace(x.AccountFormattedName)
                        ? UnavailableAccountLabel
                        : x.AccountFormattedName
                })
                .OrderBy(x => x.DisplayName, StringComparer.CurrentCulture)
                .ToList();

            // The first record by display name becomes the source of the row's subject, status and
            // dates.
            var representative = orderedRecords.First().Item;

            // Recipients without an account are dropped, and duplicate accounts keep only their
            // first record. For example, Adams, Adams and Baker on accounts A2, A2 and A1 give two
            // recipients.
            var recipients = orderedRecords
                .Where(x => !string.IsNullOrWhiteSpace(x.Item.account__v))
                .Select(x => new RecipientInfo
                {
                    AccountId = x.Item.account__v,
                    SentEmailId = x.Item.id,
                    ToAddress = x.Item.account_email__v,
                    DisplayName = x.DisplayName
                })
                .DistinctBy(x => x.AccountId)
                .ToList();

            // When `targetCollection` is the list now shown in `EmailItems`, each added row
            // reaches the UI right away.
            targetCollection.Add(CreateRowVm(representative, recipients));
        }

        // Raised after both scheduled and draft loads, but not when the query returns no records.
        this.RaisePropertyChangedTS(nameof(ScheduledEmailCount));
        this.RaisePropertyChangedTS(nameof(ScheduledLabel));
    }

    /// <summary>
    /// The collection is created before loading, so `OnSelectedModeChanged` can bind to it even
    /// when no rows come back.
    /// </summary>
    public void LoadScheduledEmails()
    {
        if (_scheduledEmails == null)
        {
            _scheduledEmails = new ObservableCollection<MSentEmailRowViewModel>();
        }
     
        LoadGroupedEmails(GetScheduledEmailRecords, _scheduledEmails);
    }

    public void LoadDraftEmails()
    {
        if (_draftEmails == null)
        {
            _draftEmails = new ObservableCollection<MSentEmailRowViewModel>();
        }

        LoadGroupedEmails(GetDraftEmailRecords, _draftEmails);
    }

    /// <summary>
    /// Selects the remembered email for the current mode, or the first row if that id is no longer
    /// in the list, or null if the list is empty.
    /// </summary>
    private void RestoreSelection()
    {
        string selectedId = _emailTabSessionData.GetSelectedEmailId(SelectedMode);

        var selected = EmailItems?.FirstOrDefault(x => x.id == selectedId)
                       ?? EmailItems?.FirstOrDefault();

        SelectedEmail = selected;
        SelectionRestored?.Invoke();
    }
    /// <summary>
    /// Returns a condition that leaves out AI-enabled templates, or an empty string when the
    /// template object has no such field.
    /// </summary>
    private string GetAiTemplateSqlFilter(string tableAlias = "ad")
    {
        // The metadata lookup runs once; the three record queries reuse the cached answer.
        if (!_hasAiEnabledTemplateField.HasValue)
        {
            var fieldDefn = _metadataProvider.GetFieldDefn(
                ApprovedDocumentsConstants.APPROVED_DOCUMENT_API_NAME,
                ApprovedDocumentsConstants.AI_ENABLED_TEMPLATE_FIELD);

            _hasAiEnabledTemplateField = fieldDefn != null;
        }

        return _hasAiEnabledTemplateField.GetValueOrDefault()
            ? $"AND {tableAlias}.{ApprovedDocumentsConstants.AI_ENABLED_TEMPLATE_FIELD} != 'true'"
            : string.Empty;
    }

    /// <summary>
    /// Doubles single quotes so the value can sit inside a SQL string literal. For example,
    /// `O'Neil` becomes `O''Neil`, and null stays null.
    /// </summary>
    private static string? EscapeSqlLiteral(string? value) => value?.Replace("'", "''");

    private List<SentEmailRowDto> GetSentEmailRecords()
    {
        // Quotes and comma-joins the non-blank values. For example, `A`, null and `B` give
        // `'A','B'`.
        string ToSqlInList(IEnumerable<string>? items) =>
            string.Join(",",
                (items ?? Enumerable.Empty<string>())
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Select(x => $"'{EscapeSqlLiteral(x)}'"));

        // The user id is escaped before it is placed inside the quoted owner filter.
        var userId = EscapeSqlLiteral(_metadataProvider.GetUserInfo()?.userId);

        // Object types whose sent emails do not appear in the Sent list; a type not found in the
        // metadata gives null, which `ToSqlInList` drops.
        var objectTypeApiNamesToExclude = new[]
        {
        _metadataProvider.GetObjectTypeByApiName(ApprovedDocumentsConstants.EMAIL_RECEIPT_API_NAME, ApprovedDocumentsConstants.SENT_EMAIL_API_NAME)?.id,
        _metadataProvider.GetObjectTypeByApiName(ApprovedDocumentsConstants.DOUBLE_OPT_IN_API_NAME, ApprovedDocumentsConstants.SENT_EMAIL_API_NAME)?.id,
        _metadataProvider.GetObjectTypeByApiName("events_management__v", ApprovedDocumentsConstants.SENT_EMAIL_API_NAME)?.id
    };

        // Draft, approved, group, scheduled and discarded statuses are shown elsewhere or not at
        // all, so they are kept out of Sent.
        var statusesToExclude = new[]
        {
        ApprovedDocumentsConstants.DRAFT_STATUS,
        ApprovedDocumentsConstants.APPROVED_STATUS,
        ApprovedDocumentsConstants.EMAIL_GROUP_STATUS,
        ApprovedDocumentsConstants.SCHEDULED_STATUS,
        MSentEmail.STATUS_DISCARDED
    };

        try
        {
            // Rows are sorted newest first by sent date; a null or empty sent date falls back to
            // the capture date.
            var selectSql = $@"
                        {BuildSentEmailSelect(includeAccountFullName: true)}
                        WHERE se.{ApprovedDocumentsConstants.OWNER_ID_FIELD} = '{userId}'
                            AND se.{ApprovedDocumentsConstants.OBJECT_TYPE_FIELD} NOT IN ({ToSqlInList(objectTypeApiNamesToExclude)})
                            AND se.{ApprovedDocumentsConstants.SENT_EMAIL_STATUS_FIELD} NOT IN ({ToSqlInList(statusesToExclude)})
                            {GetAiTemplateSqlFilter()}
                        ORDER BY
                                CASE 
                                    WHEN se.{ApprovedDocumentsConstants.EMAIL_SENT_DATE_FIELD} IS NULL 
                                         OR se.{ApprovedDocumentsConstants.EMAIL_SENT_DATE_FIELD} = '' 
                                    THEN se.{ApprovedDocumentsConstants.CAPTURE_DATE_FIELD}
                                    ELSE se.{ApprovedDocumentsConstants.EMAIL_SENT_DATE_FIELD}
                                END DESC";
            return _dataBaseService.Query<SentEmailRowDto>(_dataBaseService.MainDbConn, selectSql).ToList();
        }
        catch (Exception ex)
        {
            // On failure only the message is logged, and an empty list comes back, so the UI shows
            // its empty state instead of an error.
            Logger.Error(nameof(GetSentEmailRecords), ex.Message);
            return new List<SentEmailRowDto>();
        }
    }

    private List<SentEmailRowDto> GetScheduledEmailRecords()
    {
        var userId = EscapeSqlLiteral(_metadataProvider.GetUserInfo()?.userId);

        try
        {
            // Scheduled emails are sorted by send time, soonest first.
            var selectSql = $@"
                        {BuildSentEmailSelect(includeAccountFullName: true)}
                        WHERE se.{ApprovedDocumentsConstants.OWNER_ID_FIELD} = '{userId}'
                            AND se.{ApprovedDocumentsConstants.SENT_EMAIL_STATUS_FIELD} = '{ApprovedDocumentsConstants.SCHEDULED_STATUS}'
                            {GetAiTemplateSqlFilter()}
                        ORDER BY se.{ApprovedDocumentsConstants.SCHEDULED_SEND_DATE_TIME_FIELD} ASC";
            return _dataBaseService.Query<SentEmailRowDto>(_dataBaseService.MainDbConn, selectSql).ToList();
        }
        catch (Exception ex)
        {
            Logger.Error(nameof(GetScheduledEmailRecords), ex.Message);
            return new List<SentEmailRowDto>();
        }
    }

    private List<SentEmailRowDto> GetDraftEmailRecords()
    {
        var userId = EscapeSqlLiteral(_metadataProvider.GetUserInfo()?.userId);

        try
        {
            // Drafts are sorted by capture date, newest first.
            var selectSql = $@"
                        {BuildSentEmailSelect(includeAccountFullName: true)}
                        WHERE se.{ApprovedDocumentsConstants.OWNER_ID_FIELD} = '{userId}'
                            AND se.{ApprovedDocumentsConstants.SENT_EMAIL_STATUS_FIELD} = '{ApprovedDocumentsConstants.DRAFT_STATUS}'
                            {GetAiTemplateSqlFilter()}
                        ORDER BY se.{ApprovedDocumentsConstants.CAPTURE_DATE_FIELD} DESC";
            return _dataBaseService.Query<SentEmailRowDto>(_dataBaseService.MainDbConn, selectSql).ToList();
        }
        catch (Exception ex)
        {
            Logger.Error(nameof(GetDraftEmailRecords), ex.Message);
            return new List<SentEmailRowDto>();
        }
    }

    /// <summary>
    /// The two object types are cached after their first lookup, while the labels are looked up
    /// again on every row built. A null recipient list becomes an empty collection.
    /// </summary>
    private MSentEmailRowViewModel CreateRowVm(SentEmailRowDto source, List<RecipientInfo> recipients)
    {
        // Build ViewModel from the raw data and attach human readable labels
        return new MSentEmailRowViewModel(
            source,
            GetCampaignManagerFieldEmailObjectType()?.Id,
            GetCampaignManagerFieldEmailObjectType()?.Label,
            GetCampaignObjectType()?.id,
            RecommendedLabel,
            BouncedLabel,
            FailedLabel,
            RejectedLabel,
            TemplateExpiredLabel,
            TemplateUnavailableLabel,
            NoSubjectLabel,
            new ObservableCollection<RecipientInfo>(recipients ?? new List<RecipientInfo>()));
    }

    /// <summary>
    /// Saves the mode to the session, sets the header, shows the cached collection for the mode and
    /// then restores the selection.
    /// </summary>
    private void OnSelectedModeChanged(EmailSelectorBarMode mode)
    {
        // Saved first, so the session holds the new mode before selection restore reads the id for
        // that mode.
        _emailTabSessionData.SelectedMode = this.SelectedMode;
        // Update header text
        Header = mode switch
        {
            EmailSelectorBarMode.Sent => SentLabel,
            EmailSelectorBarMode.Scheduled => ScheduledLabel,
            EmailSelectorBarMode.Drafts => DraftsLabel,
            _ => Header
        };

        // Choose which collection to show
        var collectionForMode = mode switch
        {
            EmailSelectorBarMode.Sent => _sentEmails,
            EmailSelectorBarMode.Scheduled => _scheduledEmails,
            EmailSelectorBarMode.Drafts => _draftEmails,
            _ => null
        };
        // A collection that was never loaded, such as scheduled when its field is hidden, is shown
        // as a new empty list that is not cached.
        EmailItems = collectionForMode ?? new ObservableCollection<MSentEmailRowViewModel>();

        // Runs after `EmailItems` is swapped, so the lookup only searches the rows of the new
        // mode.
        RestoreSelection();
    }


    /// <summary>
    /// Loads every collection first and then applies the mode saved in the session, so the mode
    /// switch finds its data.
    /// </summary>
    public void LoadAllData()
    {
        LoadSentEmails();  // Always load Sent
        if (this.IsScheduledVisible) LoadScheduledEmails();  // Field-level security
        LoadDraftEmails();

        // When the saved mode already matches, the `SelectedMode` setter returns without effect,
        // so the switch is forced below to show the list and selection.
        bool alreadySelected = SelectedMode == _emailTabSessionData.SelectedMode;
        SelectedMode = _emailTabSessionData.SelectedMode;
        if (alreadySelected)
        {
            OnSelectedModeChanged(SelectedMode);
        }
    }

    /// <summary>
    /// Removes the row from the shown list. This is the same instance as the cached mode
    /// collection, so the cache changes too. An unknown id does nothing.
    /// </summary>
    public void RemoveEmailFromList(string emailId)
    {
        var emailToRemove = EmailItems.FirstOrDefault(e => e.id == emailId);
        if (emailToRemove == null)
            return;

        // The index is taken before removal to choose the neighbour to select next.
        var removedIndex = EmailItems.IndexOf(emailToRemove);
        EmailItems.RemoveAt(removedIndex);

        // Adjust selection
        if (EmailItems.Count == 0)
        {
            // The `SelectedEmail` setter keeps the last stored id when the selection becomes null.
            SelectedEmail = null;
        }
        else if (removedIndex == 0)
        {
            SelectedEmail = EmailItems[0]; // Select first
        }
        else
        {
            // For example, removing index 2 of 5 rows selects the row now at index 1.
            SelectedEmail = EmailItems[removedIndex - 1]; // Select previous
        }

        SelectionRestored?.Invoke();  // Preserve selection after delete

        // The list reference does not change, so the computed empty-state properties are raised by
        // hand.
        this.RaisePropertyChangedTS(nameof(EmailItems));
        this.RaisePropertyChangedTS(nameof(IsListEmpty));
        this.RaisePropertyChangedTS(nameof(EmptyStateLabel));
    }
    #endregion

    #region Metadata Cache
    private global::Metadata.SeltaVo.Metadata.VaultObject.ObjectType _campaignManagerFieldEmailObjectType;
    private global::Metadata.SeltaVo.Metadata.VaultObject.ObjectType _campaignObjectType;

    /// <summary>
    /// Cached with `??=`; a null result is not cached, so the lookup runs again on the next call.
    /// </summary>
    private global::Metadata.SeltaVo.Metadata.VaultObject.ObjectType GetCampaignManagerFieldEmailObjectType() =>
        _campaignManagerFieldEmailObjectType ??= _metadataProvider.GetObjectTypeByApiName(
            "cm_field_email__v",
            ApprovedDocumentsConstants.SENT_EMAIL_API_NAME);

    private global::Metadata.SeltaVo.Metadata.VaultObject.ObjectType GetCampaignObjectType() =>
        _campaignObjectType ??= _metadataProvider.GetObjectTypeByApiName(
            ApprovedDocumentsConstants.CAMPAIGN_OBJECT_TYPE,
            ApprovedDocumentsConstants.SENT_EMAIL_API_NAME);
    #endregion
}

/// <summary>
/// One result row of the sent email query; property names match the selected columns and their
/// aliases.
/// </summary>
public sealed class SentEmailRowDto
{
    public string id { get; init; } = default!;
    public string? subject__v { get; init; }
    public string? account__v { get; init; }
    public string? account_email__v { get; init; }
    public string? sent_email_status__v { get; init; }
    /// <summary>
    /// Nullable because the record may have no sent date; the sent query then sorts it by capture
    /// date.
    /// </summary>
    public DateTime? email_sent_date__v { get; init; }
    public DateTime? capture_datetime__v { get; init; }
    public DateTime? scheduled_send_datetime__v { get; init; }
    public string? object_type__v { get; init; }
    public string? approved_email_template__v { get; init; }
    /// <summary>
    /// `TemplateName` and `ApprovedDocumentStatus` come from the LEFT JOIN and are null when the
    /// template is not found.
    /// </summary>
    public string? TemplateName { get; init; }
    public string? ApprovedDocumentStatus { get; init; }
    public string? email_config_values__v { get; set; }
    public string? email_config_values_file__v { get; set; }
    public string? email_group_id__v { get; set; }
    public string? email_fragments__v { get; set; }
    /// <summary>
    /// Filled only by the account join and null when the account is not found; the loaders then
    /// show the unavailable-account label.
    /// </summary>
    public string? AccountFormattedName { get; set; }
}
