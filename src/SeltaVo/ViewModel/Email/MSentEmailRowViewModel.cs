/*
 * Row view model for one sent-email record in a list. It copies the record's fields from a
 * SentEmailRowDto, takes its display labels from the caller, and derives a badge, a date, a status
 * icon, banner text and severity, and a shortened recipient line for binding. Scheduled and draft
 * rows also get a template check. When the document status is expired or blank, the constructor
 * runs an EmailValidator once and stores whether a newer template version exists. That flag then
 * suppresses the template warning in the status properties. RecipientInfo holds one selectable
 * recipient.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Localization;
using SeltaVo.Model;
using WinRT;
using SeltaVo.View.Converter;
using SeltaVo.View.Controls.Online;
using Tortenex.CrmDesktop.ValroNor;
using CommonServiceLocator;

namespace SeltaVo.ViewModel.Email
{
    [GeneratedBindableCustomProperty]
    public sealed partial class MSentEmailRowViewModel : TortenexObservableObject
    {
        // Display plan label by object_type__v
        private readonly string _campaignManagerFieldEmailObjectTypeId;
        private readonly string _campaignManagerFieldEmailObjectTypeLabel;
        /// <summary>
        /// IsRecommended matches object_type__v against this id to choose the recommended badge.
        /// </summary>
        private readonly string _campaignObjectTypeId;
        private readonly string _recommendedLabel;

        // Status banner
        private readonly string _bouncedLabel, _failedLabel, _rejectedLabel;
        /// <summary>
        /// These labels are used only when ShouldCheckTemplate holds and no newer template version
        /// is available.
        /// </summary>
        private readonly string _templateExpiredLabel, _templateUnavailableLabel;
        private readonly string _noSubjectLabel;

        /// <summary>
        /// All values are fixed here except Recipients, IsSelected and
        /// IsNewerTemplateVersionAvailable. Labels are passed in rather than looked up, so the
        /// caller decides the shown text.
        /// </summary>
        public MSentEmailRowViewModel(SentEmailRowDto source,
            string campaignManagerFieldEmailObjectTypeId,
            string campaignManagerFieldEmailObjectTypeLabel,
            string campaignObjectTypeId,
            string recommendedLabel,
            string bouncedLabel, string failedLabel, string rejectedLabel,
            string templateExpiredLabel, string templateUnavailableLabel,
            string noSubjectLabel, ObservableCollection<RecipientInfo> recipients)
        {
            _campaignManagerFieldEmailObjectTypeId = campaignManagerFieldEmailObjectTypeId;
            _campaignManagerFieldEmailObjectTypeLabel = campaignManagerFieldEmailObjectTypeLabel;
            _campaignObjectTypeId = campaignObjectTypeId;
            _recommendedLabel = recommendedLabel;

            _bouncedLabel = bouncedLabel;
            _failedLabel = failedLabel;
            _rejectedLabel = rejectedLabel;
            _templateExpiredLabel = templateExpiredLabel;
            _templateUnavailableLabel = templateUnavailableLabel;
            _noSubjectLabel = noSubjectLabel;

            id = source.id;
            account__v = source.account__v;
            object_type__v = source.object_type__v;
            approved_email_template__v = source.approved_email_template__v;
            email_config_values__v = source.email_config_values__v;
            email_config_values_file__v = source.email_config_values_file__v;
            scheduled_send_datetime__v = source.scheduled_send_datetime__v;
            email_group_id__v = source.email_group_id__v;
            email_sent_date__v = source.email_sent_date__v;
            capture_datetime__v = source.capture_datetime__v;
            email_fragments__v = source.email_fragments__v;

            // A null or empty subject shows the supplied no-subject label instead.
            Subject = string.IsNullOrEmpty(source.subject__v) ? _noSubjectLabel : source.subject__v;
            Recipient = source.account_email__v;
            Recipients = recipients;
            Status = source.sent_email_status__v;
            TemplateName = source.TemplateName;
            ApprovedDocumentStatus = source.ApprovedDocumentStatus;
            AccountFormattedName = source.AccountFormattedName;
            // Status and ApprovedDocumentStatus must be assigned above before this check, because
            // it reads them. It runs only for scheduled or draft rows whose document is expired or
            // has a blank status.
            if (ShouldCheckTemplate)
            {
                if (IsTemplateExpired || IsTemplateUnavailable)
                {
                    var validator = new EmailValidator();
                    var errors = new EmailValidationResult();
                    validator.ValidateTemplate(approved_email_template__v, errors);
                    // Only the ApprovedDocumentNewVersionAvailable code is read from the result;
                    // other errors are ignored. When it is true, the status properties fall back
                    // to the send-status mapping.
                    IsNewerTemplateVersionAvailable = errors.Errors.Contains(EmailValidationErrorCode.ApprovedDocumentNewVersionAvailable);
                }
            }
        }
        public string id { get; }
        public string? approved_email_template__v { get; }
        public string? account__v { get; }
        public string? email_config_values__v { get; }
        public string? email_config_values_file__v { get; }
        public string? object_type__v { get; }
        public DateTime? scheduled_send_datetime__v { get; }
        public string? email_group_id__v { get; }
        public DateTime? email_sent_date__v { get; }
        public DateTime? capture_datetime__v { get; }
        public string? email_fragments__v { get; }

        public string Subject { get; }
        public string? Recipient { get; }
        public string? Status { get; }
        public string? TemplateName { get; }
        public string? ApprovedDocumentStatus { get; }
        public string? AccountFormattedName { get; }

        /// <summary>
        /// Scheduled rows show the scheduled time and drafts show the capture time. Other rows show
        /// the sent date, falling back to the capture time when the sent date formats to null or
        /// empty. Only that last fallback turns a null result into an empty string.
        /// </summary>
        public string DisplayDate =>
            IsScheduled ? LocalizationUtils.FormatRelativeDateTime(scheduled_send_datetime__v)
                : IsDraft ?
                    LocalizationUtils.FormatRelativeDateTime(capture_datetime__v)
                    : string.IsNullOrEmpty(LocalizationUtils.FormatRelativeDateTime(email_sent_date__v)) ? LocalizationUtils.FormatRelativeDateTime(capture_datetime__v) ?? string.Empty
                    : LocalizationUtils.FormatRelativeDateTime(email_sent_date__v);

        // Recommended vs Campaign label
        public bool IsRecommended => object_type__v == _campaignObjectTypeId;
        public bool IsCampaign => object_type__v == _campaignManagerFieldEmailObjectTypeId;

        public string RecommendedLabel => _recommendedLabel;
        public string CampaignLabel => _campaignManagerFieldEmailObjectTypeLabel;
        // Error messages
        public string BouncedLabel => _bouncedLabel;
        public string RejectedLabel => _rejectedLabel;
        public string FailedLabel => _failedLabel;
        public string TemplateExpiredLabel => _templateExpiredLabel;
        public string TemplateUnavailableLabel => _templateUnavailableLabel;
        public string NoSubjectLabel => _noSubjectLabel;

        public string CampaignManagerFieldEmailObjectTypeId => _campaignManagerFieldEmailObjectTypeId;
        public string CampaignObjectTypeId => _campaignObjectTypeId;

        /// <summary>
        /// Recommended wins if both ids match. The result is null when neither matches, which makes
        /// HasLabel false.
        /// </summary>
        public string? LabelText => IsRecommended ? RecommendedLabel
                   : IsCampaign ? CampaignLabel
                   : null;

        public bool HasLabel => !string.IsNullOrWhiteSpace(LabelText);

        public string StatusIconSource
        {
            get
            {
                // The warning icon replaces the status icon only for scheduled or draft rows with
                // an expired or unavailable template and no newer version. Otherwise bounced,
                // dropped, failed and rejected map to the error icon, and any other status,
                // including null, maps to the default icon.
                if (ShouldCheckTemplate)
                {
                    if (!IsNewerTemplateVersionAvailable)
                    { 
                        if (IsTemplateExpired || IsTemplateUnavailable)
                        {
                            return "ms-appx:///CRMDesktopResources/Assets/EmailStateWarning.svg";
                        }
                    }
                }

                return Status switch
                {
                    "bounced__v" or "dropped__v" or "failed__v" or "rejected__v" => "ms-appx:///CRMDesktopResources/Assets/EmailStateError.svg",
                    _ => "ms-appx:///CRMDesktopResources/Assets/EmailStateDefault.svg",
                };
            }
        }

        public string StatusBannerMessage
        {
            get
            {
                // Unavailable is tested before expired, but a blank status never equals
                // expired__v, so at most one of them applies. Dropped shares the bounced text, and
                // any other status gives an empty string.
                if (ShouldCheckTemplate)
                {
                    if (!IsNewerTemplateVersionAvailable)
                    {
                        if (IsTemplateUnavailable)
                            return _templateUnavailableLabel;
                        if (IsTemplateExpired)
                            return _templateExpiredLabel;
                    }
                }

                return Status switch
                {
                    "bounced__v" or "dropped__v" => _bouncedLabel,
                    "failed__v" => _failedLabel,
                    "rejected__v" => _rejectedLabel,
                    _ => string.Empty,
                };
            }
        }

        public InfoBarSeverity StatusBannerSeverity
        {
            get
            {
                // Warning is returned only in the template case. Every other case reports Error,
                // including statuses whose banner message is empty, so this value alone does not
                // say whether a banner applies.
                if (ShouldCheckTemplate && !IsNewerTemplateVersionAvailable)
                {
                    if (IsTemplateExpired || IsTemplateUnavailable)
                        return InfoBarSeverity.Warning;
                }

                return InfoBarSeverity.Error;
            }
        }

        public bool ShouldCheckTemplate
        {
            get
            {
                return IsScheduled || IsDraft;
            }
        }
        /// <summary>
        /// Set by the constructor. Assigning it later raises no PropertyChanged, neither for itself
        /// nor for the status properties derived from it.
        /// </summary>
        public bool IsNewerTemplateVersionAvailable { get; set; } = false;
        public bool IsScheduled => Status == MSentEmail.STATUS_SCHEDULED;
        public bool IsDraft => Status == MSentEmail.STATUS_DRAFT;
        public bool IsTemplateExpired => ApprovedDocumentStatus == "expired__v";
        /// <summary>
        /// A null, empty or whitespace document status counts as unavailable.
        /// </summary>
        public bool IsTemplateUnavailable => string.IsNullOrWhiteSpace(ApprovedDocumentStatus);

        
        /// <summary>
        /// Replacing the collection notifies both Recipients and RecipientDisplay. Adding or
        /// removing items in the same collection raises nothing here.
        /// </summary>
        public ObservableCollection<RecipientInfo> Recipients
        {
            get => _recipients;
            set
            {
                if (!ReferenceEquals(_recipients, value))
                {
                    _recipients = value;
                    OnPropertyChanged(nameof(Recipients));
                    OnPropertyChanged(nameof(RecipientDisplay));
                }
            }
        }
        private const int MaxRecipientDisplayLength = 40;
        
        public string RecipientDisplay
        {
            get
            {
                var names = Recipients
                    .Select(r => r.ToAddress)
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .ToList();

                if (names.Count == 0)
                    return string.Empty;

                // The first address is always shown. If it is longer than 40, it is cut to 37
                // characters plus "...", which is exactly 40.
                var display = names[0].Length > MaxRecipientDisplayLength
                    ? names[0][..37] + "..."
                    : names[0];

                if (names.Count == 1)
                    return display;

                foreach (var next in names.Skip(1))
                {
                    var candidate = $"{display}, {next}";
                    // The loop stops at the first address that doesn't fit, so a shorter address
                    // later in the list is not tried.
                    if (candidate.Length > MaxRecipientDisplayLength) break;
                    display = candidate;
                }

                // Counts the shown addresses by splitting the joined text on the separator.
                var displayedCount = display.Split(", ").Length;
                var remaining = names.Count - displayedCount;

                // The "+N" suffix is added after the length check, so the result can exceed 40
                // characters.
                return remaining > 0 ? $"{display}, +{remaining}" : display;
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged();
                }
            }
        }

        private RelayCommand? _viewDetailsCommand;
        private ObservableCollection<RecipientInfo> _recipients = new();

        public RelayCommand ViewDetailsCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                _viewDetailsCommand ??= new RelayCommand(() => { ViewDetails(); });
                return _viewDetailsCommand;
            }
        }

        public void ViewDetails()
        {
            // Resolves the service from the global locator on each call and opens the
            // sent_email__v record with this row's id.
            IGoOnlineService? goOnlineService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IGoOnlineService>();
            goOnlineService.GoOnline("sent_email__v", id);
        }
    }

    /// <summary>
    /// Address and ids are plain properties without notification. Only IsSelected and DisplayName
    /// raise PropertyChanged, and only when the value actually changes.
    /// </summary>
    [GeneratedBindableCustomProperty]
    public sealed class RecipientInfo : TortenexObservableObject
    {
        public string? AccountId { get; set; }
        public string? ToAddress { get; set; }
        public string? SentEmailId { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set { if (_isSelected != value) { _isSelected = value; OnPropertyChanged(); } }
        }

        private string? _displayName;
        public string? DisplayName
        {
            get => _displayName;
            set { if (_displayName != value) { _displayName = value; OnPropertyChanged(); } }
        }
    }
}
