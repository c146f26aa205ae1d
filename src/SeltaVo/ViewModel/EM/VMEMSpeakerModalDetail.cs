/*
 * Backs the speaker detail modal of an event. The constructor takes the speaker from the selected
 * item and reads a semicolon-separated list from the event's first speaker-fields rule, falling
 * back to a built-in default. That list sets flags for the CV, services, training and
 * recent-events sections and fills DetailFields. The flags then decide which tables are built and
 * whether a CV attachment is looked up. LoadCVAsync later picks a display mode from the CV's file
 * extension, and CVMode drives the Show* visibility properties. Recent events come from a remote
 * service, with a local database query as the fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.ComponentModel;
using SeltaVo.ConnectedMode;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository.EM;
using SeltaVo.Utils;
using SeltaVo.View.Controls.EM;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Localization;

namespace SeltaVo.ViewModel.EM;

public partial class VMEMSpeakerModalDetail : VMEMObjectModalDetail
{
    /// <summary>
    /// Entries are separated by ";;", but parsing splits on ";" and drops empty entries, so the
    /// doubled separators cost nothing; ";;CV;;Services;;" yields "cv" and "services".
    /// </summary>
    private const string DefaultSpeakerFields = ";;CV;;Services;;RecentEvents;;Training;;address__v;;em_speaker_status__v;;cap_remaining__v;;year_to_date_utilization__v;;";

    /// <summary>
    /// All three extension sets ignore case, so ".PDF" matches. An extension found in none of them
    /// leaves CVMode unchanged in LoadCVAsync.
    /// </summary>
    private static readonly HashSet<string> _webViewExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ".pdf", ".jpg", ".jpeg", ".png" };
    private static readonly HashSet<string> _vaultRendererExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ".doc", ".docx" };
    private static readonly HashSet<string> _richEditExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ".rtf", ".txt" };

    private readonly MEMSpeaker _speaker;
    private readonly IFileContentTemplateProvider _fileContentProvider = ServiceLocator.Current.GetInstance<IFileContentTemplateProvider>();
    /// <summary>
    /// Set only while parsing the field list, so the constructor must parse before it checks this
    /// flag.
    /// </summary>
    private bool _hasCVConfig;

    /// <summary>
    /// Changing the tab raises change notifications for both tab flags, so the view swaps Overview
    /// and CV content.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowOverviewTab))]
    [NotifyPropertyChangedFor(nameof(ShowCVTab))]
    private ProfileTabType _selectedTab;

    /// <summary>
    /// Starts as NotLoaded, which makes every CV visibility flag false until LoadCVAsync picks a
    /// mode.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowCVWebView))]
    [NotifyPropertyChangedFor(nameof(ShowCVRichEditBox))]
    [NotifyPropertyChangedFor(nameof(ShowCVError))]
    [NotifyPropertyChangedFor(nameof(ShowCVSection))]
    private CVDisplayMode _cVMode;

    [ObservableProperty]
    private string _cVLocalFilePath = string.Empty;

    public MAttachment CVAttachment { get; private set; }

    /// <summary>
    /// Builds the title by formatting the services message with empty arguments and trimming off
    /// the surrounding whitespace.
    /// </summary>
    public string ServicesSectionTitle => EMMessageManager.FormatServicesMessage(string.Empty, Array.Empty<string>()).Trim();

    public bool ShowServices { get; private set; }

    public string TrainingSectionTitle => EMMessageManager.FormatTrainingMessage(string.Empty, Array.Empty<string>()).Trim();

    public bool ShowTraining { get; private set; }

    /// <summary>
    /// True only when the field list names the CV and an attachment whose name starts with "cv" was
    /// found.
    /// </summary>
    public bool ShowTabs { get; private set; }

    public bool ShowOverviewTab => SelectedTab == ProfileTabType.Overview;

    public bool ShowCVTab => SelectedTab == ProfileTabType.CV;

    /// <summary>
    /// Local files and the renderer used for Word documents both display in the web view.
    /// </summary>
    public bool ShowCVWebView => CVMode == CVDisplayMode.LocalWebView || CVMode == CVDisplayMode.VaultRenderer;

    public bool ShowCVRichEditBox => CVMode == CVDisplayMode.RichEditBox;

    public bool ShowCVError => CVMode == CVDisplayMode.Error;

    public bool ShowCVSection => ShowCVWebView || ShowCVRichEditBox;

    public List<EMSpeakerServiceRow> ServicesData { get; private set; } = new List<EMSpeakerServiceRow>();

    public List<EMDataTableColumn> ServicesColumns { get; private set; } = new List<EMDataTableColumn>();

    public List<EMSpeakerTrainingRow> TrainingData { get; private set; } = new List<EMSpeakerTrainingRow>();

    public List<EMDataTableColumn> TrainingColumns { get; private set; } = new List<EMDataTableColumn>();

    public string CVFileName { get; private set; } = string.Empty;

    public VMEMSpeakerModalDetail(EMSpeakerManager.SpeakerItem item, MEMEvent @event) : base(@event)
    {
        _speaker = (MEMSpeaker)item.Model;
        PageTitle = _speaker.name__v;
        Specialty = _speaker.speaker_identifier__v;
        Avatar = item.Avatar;
        Badge = item.Badge;
        // Hands the already loaded speaker in as "Model", so the object view model shows this
        // record in view state.
        ObjectVM = _viewModelBuilder.CreateInstance(_speaker.id, "em_speaker__v", _speaker.object_type__v, eObjectState.View, new Dictionary<string, object> { ["Model"] = _speaker });
        ObjectVM.DisableLink = true;
        // Must come first, because the section flags tested below are set here.
        ParseFieldsAndSections();
        if (_hasCVConfig)
        {
            LoadCVAttachment();
            ShowTabs = CVAttachment != null;
        }
        if (ShowServices)
        {
            SetupServicesColumns();
            // Rows are sorted by service name, and each rate is formatted per row.
            ServicesData = item.ProfileServices
                .OrderBy(q => q.qualification_name__v)
                .Select(q => new EMSpeakerServiceRow { Service = q.qualification_name__v, Rate = FormatServiceRate(q) })
                .ToList();
        }
        if (ShowTraining)
        {
            SetupTrainingColumns();
            // Newest end date first. Rows without an end date sort as smallest, so they come last
            // and show an empty date.
            TrainingData = item.ProfileTraining
                .OrderByDescending(q => q.end_date__v)
                .Select(q => new EMSpeakerTrainingRow
                {
                    Topic = q.qualification_name__v,
                    EndDate = q.end_date__v.HasValue
                        ? LocalizationUtils.DateToString(q.end_date__v.Value, LocalizationUtils.DATEFORMATWITHDAY)
                        : string.Empty
                })
                .ToList();
        }
        if (ShowRecentEvents)
        {
            // Column headers come from the event speaker object and its status field before the
            // rows are loaded.
            SetupRecentEventsColumns("em_event_speaker__v", "em_event_speaker_status__v");
            LoadRecentEventsAsync();
        }
        if (item.IsSelectionEnabled)
        {
            // The button text toggles: "remove" when the speaker is already selected, otherwise
            // "add".
            PrimaryButtonText = item.IsSelected ? EMMessageManager.RemoveSpeakerMessage : EMMessageManager.AddSpeakerMessage;
        }
    }

    private void LoadCVAttachment()
    {
        EMPredicate filter = new EMPredicate("object_record_id__sys", PredComp.Equals, _speaker.id);
        List<MAttachment> attachments = _db.GetObjects<MAttachment>("attachment__sys", filter);
        // Keeps attachments whose file name starts with "cv" in any case; a null name fails the
        // "== true" test. Given "CV_old.pdf" and "cv.docx", the one with the later modified date
        // wins.
        CVAttachment = attachments
            .Where(a => a.file_name__sys?.StartsWith("cv", StringComparison.OrdinalIgnoreCase) == true)
            .OrderByDescending(a => a.modified_date__v)
            .FirstOrDefault();
        // With no match, CVAttachment stays null and the file name is empty, which leaves ShowTabs
        // false.
        CVFileName = CVAttachment?.file_name__sys ?? string.Empty;
    }

    private void ParseFieldsAndSections()
    {
        // Only the first rule is used; with no rule, the default list applies.
        MEMEventRule rule = EMUtils.FetchEventRules(_event, MEMEventRule.ObjectType.speaker_fields__v, null).FirstOrDefault();
        string speakerFields = rule?.speaker_fields__v ?? DefaultSpeakerFields;
        // Entries are lowercased, trimmed and deduplicated, so "CV; cv ;;address__v" gives "cv"
        // and "address__v", and no field is added twice.
        IEnumerable<string> entries = speakerFields.ToLower()
            .Split(";", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Distinct();
        // Clears first, so calling this again does not pile up duplicates.
        DetailFields.Clear();
        foreach (string entry in entries)
        {
            switch (entry)
            {
                case "cv":
                    _hasCVConfig = true;
                    break;
                case "services":
                    ShowServices = true;
                    break;
                case "recentevents":
                    ShowRecentEvents = true;
                    break;
                case "training":
                    ShowTraining = true;
                    break;
                default:
                    // Any other entry counts as a speaker field name and is kept only if the
                    // metadata reports that field exists.
                    if (_metadataProvider.DoesFieldExist("em_speaker__v", entry))
                    {
                        DetailFields.Add(entry);
                    }
                    break;
            }
        }
    }

    public async Task LoadCVAsync()
    {
        // Reads CVAttachment directly, so this must run only after an attachment was found.
        string extension = CVAttachment.ContentExtension;
        if (_webViewExtensions.Contains(extension))
        {
            await SetLocalFileModeAsync(CVDisplayMode.LocalWebView);
        }
        else if (_richEditExtensions.Contains(extension))
        {
            await SetLocalFileModeAsync(CVDisplayMode.RichEditBox);
        }
        else if (_vaultRendererExtensions.Contains(extension))
        {
            // Word documents need the online renderer; without an internet connection the CV shows
            // the error state instead.
            CVMode = _internetConnectionService.CheckInternet() ? CVDisplayMode.VaultRenderer : CVDisplayMode.Error;
        }
    }

    private async Task<string> TryGetLocalFilePathAsync()
    {
        // Gives up only when the file is not cached and there is no connection; either condition
        // alone lets retrieval go on.
        if (!UserContentUtils.ContentFileExists(CVAttachment.ContentName) && !_internetConnectionService.CheckInternet())
        {
            return null;
        }
        IRetrieveFileContent retriever = _fileContentProvider.GetRetrieveFileContent(CVAttachment);
        if (retriever == null)
        {
            return null;
        }
        string path = await retriever.GetFileWithContent();
        // An empty path is turned into null, so callers check just one failure case.
        return string.IsNullOrEmpty(path) ? null : path;
    }

    private async Task SetLocalFileModeAsync(CVDisplayMode mode)
    {
        string path = await TryGetLocalFilePathAsync();
        if (path == null)
        {
            CVMode = CVDisplayMode.Error;
            return;
        }
        // The path is set before the mode, so the view already has the file when its visibility
        // flips on.
        CVLocalFilePath = path;
        CVMode = mode;
    }

    protected override async Task FetchRemoteRecentEventsAsync()
    {
        EMSpeakerRecentEventsResponse response = await ServiceLocator.Current.GetInstance<IEMSpeakerRecentEventsService>()
            .GetRecentEventsForSpeakerAsync(_event.id, _speaker.id);
        // The remote data is used only when the status is exactly "SUCCESS" and data came back;
        // anything else, including a null response, falls back to the local query.
        if (response?.ResponseStatus == "SUCCESS" && response.Data != null)
        {
            RecentEventsData = response.Data.Select(ev => new EMRecentEventRow
            {
                Name = ev.Name,
                FormattedStartDate = LocalizationUtils.DateToString(ev.StartTime, LocalizationUtils.DATEFORMATWITHDAY),
                TranslatedStatus = _metadataProvider.GetPicklistLabel(ev.EventSpeakerStatus, "em_event_speaker__v", "em_event_speaker_status__v") ?? ev.EventSpeakerStatus,
                OwnerName = ev.OwnerName
            }).ToList();
        }
        else
        {
            FetchRecentEventsLocally();
        }
    }

    protected override void FetchRecentEventsLocally()
    {
        // Local results are flagged as limited before the query runs.
        ShowLimitedDataWarning = true;
        // Finds this speaker's links to every event other than the current one.
        EMCompoundPredicate otherEventsFilter = new EMCompoundPredicate(EMCompoundPredicateType.And, new EMPredicate[]
        {
            new EMPredicate("speaker__v", PredComp.Equals, _speaker.id),
            new EMPredicate("event__v", PredComp.NotEquals, _event.id)
        });
        List<string> eventIds = _db.GetObjects<MEMEventSpeaker>("em_event_speaker__v", otherEventsFilter)
            .Select(s => s.event__v)
            .Where(id => !string.IsNullOrEmpty(id))
            .Distinct()
            .ToList();
        // With no other events, the result is an empty list rather than null.
        if (eventIds.Count == 0)
        {
            RecentEventsData = new List<EMRecentEventRow>();
            return;
        }
        List<MEMEvent> events = FetchTopRecentEvents(eventIds);
        EMCompoundPredicate topEventsFilter = new EMCompoundPredicate(EMCompoundPredicateType.And, new EMPredicate[]
        {
            new EMPredicate("speaker__v", PredComp.Equals, _speaker.id),
            new EMPredicate("event__v", PredComp.In, events.Select(e => e.id).ToArray())
        });
        // Speaker rows are fetched again for just the returned events, keeping one row per event
        // so the join below yields each event once.
        IEnumerable<MEMEventSpeaker> eventSpeakers = _db.GetObjects<MEMEventSpeaker>("em_event_speaker__v", topEventsFilter)
            .DistinctBy(s => s.event__v);
        List<MUser> owners = FetchEventOwners(events);
        // Inner joins drop any event that lacks a matching speaker row or owner, and the order of
        // events is kept.
        RecentEventsData = (from ev in events
                            join es in eventSpeakers on ev.id equals es.event__v
                            join u in owners on ev.ownerid__v equals u.id
                            let translatedStatus = _metadataProvider.GetPicklistLabel(es.em_event_speaker_status__v, "em_event_speaker__v", "em_event_speaker_status__v") ?? es.em_event_speaker_status__v
                            select new EMRecentEventRow
                            {
                                Name = ev.name__v,
                                FormattedStartDate = LocalizationUtils.DateToString(ev.start_time__v.GetValueOrDefault(), LocalizationUtils.DATEFORMATWITHDAY),
                                TranslatedStatus = translatedStatus,
                                OwnerName = u.name__v
                            }).ToList();
    }

    private string FormatServiceRate(MEMSpeakerQualification q)
    {
        // The rate is left blank only when both the amount and the rate type are missing; if
        // either one is present, it is formatted.
        if (!q.rate__v.HasValue && q.rate_type__v.IsNothing(true))
        {
            return string.Empty;
        }
        string currency = ValueFormatter.ValueToCurrency(q.rate__v, q.CurrencyIsoCode);
        string rateType = _metadataProvider.GetPicklistLabel(q.rate_type__v, "em_speaker_qualification__v", "rate_type__v");
        return EMMessageManager.FormatServiceRateMessage(currency, new string[] { rateType });
    }

    private void SetupServicesColumns()
    {
        // Each BindingPath must match a property name on EMSpeakerServiceRow.
        ServicesColumns = new List<EMDataTableColumn>
        {
            new EMDataTableColumn { Header = EMMessageManager.CventIntServiceTitleMessage, BindingPath = "Service" },
            new EMDataTableColumn { Header = _metadataProvider.GetObjectFieldLabel("rate__v", "em_speaker_qualification__v", "Rate"), BindingPath = "Rate" }
        };
    }

    /// <summary>
    /// Each BindingPath must match a property name on EMSpeakerTrainingRow.
    /// </summary>
    private void SetupTrainingColumns()
    {
        TrainingColumns = new List<EMDataTableColumn>
        {
            new EMDataTableColumn { Header = EMMessageManager.TopicMessage, BindingPath = "Topic" },
            new EMDataTableColumn { Header = _metadataProvider.GetObjectFieldLabel("end_date__v", "em_speaker_qualification__v", "End Date"), BindingPath = "EndDate" }
        };
    }

    /// <summary>
    /// NotLoaded is the default value, so a new instance starts with nothing shown.
    /// </summary>
    public enum CVDisplayMode
    {
        NotLoaded,
        LocalWebView,
        VaultRenderer,
        RichEditBox,
        Error,
    }

    public enum ProfileTabType
    {
        Overview,
        CV,
    }
}
