/*
 * Builds the data behind a speaker picker for one event: qualification filters, grid columns and
 * the speaker rows. The constructor runs three loaders whose order matters, because LoadSpeakers
 * joins against Filters, may reset Filters, and hands Columns to every row and sorts by the first
 * one. Filters come from the event's speaker-qualification rules matched to catalog entries and
 * their object types. Columns come from a ';;'-separated field list. Rows are the stored speakers
 * that hold every mandatory qualification, each combined with its event-speaker record, attendee
 * status and profile qualifications, and each reporting selection changes through the supplied
 * callback.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using CommonServiceLocator;
using CommunityToolkit.WinUI;
using DynamicData;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.Crm.Common.Logging.Tracing;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Services;
using SeltaVo.ConnectedMode;
using SeltaVo.ConnectedMode.Services;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository.EM;
using SeltaVo.ViewModel.EM;
using ObjectType = Metadata.SeltaVo.Metadata.VaultObject.ObjectType;

namespace SeltaVo.ViewModel.EM;

public class EMSpeakerManager
{
    public Filter[] Filters;
    public VMEMRecordSelector.Column[] Columns;
    public SpeakerItem[] Speakers;

    public EMSpeakerManager(
        MEMEvent @event,
        IEMDatabaseServiceProviding db,
        IMetadataProvider metadata,
        Action<VMEMRecordSelector.Item> itemSelectionChanged)
    {
        // Must run before LoadSpeakers, which reads Filters to decide which speakers pass and
        // which qualification IDs stay filterable.
        LoadFilters(@event, db, metadata);
        LoadColumns(@event, db, metadata);
        LoadSpeakers(@event, db, metadata, itemSelectionChanged);
    }

    [MemberNotNull(nameof(Filters))]
    private void LoadFilters(MEMEvent @event, IEMDatabaseServiceProviding db, IMetadataProvider metadata)
    {
        var rules = EMUtils.FetchEventRules(@event, MEMEventRule.ObjectType.speaker_qualification__v, db);
        var catalogs = db.GetAllObjects<MEMCatalog>("em_catalog__v");
        var objectTypes = metadata
            .GetObjectTypes("em_catalog__v", ObjectTypeFilter.IncludeMultipleTypesParentObject);
        // Each Select wraps the previous tuple in a new one, which is why later steps reach back
        // through a.a chains. Only the first rule per qualification is kept. A rule with no
        // qualification stands for the event's own topic. Both joins are inner, so a rule whose
        // catalog entry or object type is missing is dropped. A blank filter type becomes
        // optional_off__v, and the result is sorted by catalog name.
        Filters = rules
            .DistinctBy(r => r.qualification__v)
            .Select(r => (r, isTopicFilterRule: r.qualification__v.IsNothing()))
            .Select(a => (a, qualificationID: a.isTopicFilterRule ? @event.topic__v : a.r.qualification__v))
            .Join(catalogs, a => a.qualificationID, q => q.id, (a, q) => (a, q))
            .Join(objectTypes, a => a.q.object_type__v, ot => ot.id, (a, qot) => (a, qot))
            .Select(a => (a, isServiceQualification: a.qot.ApiName == "speaker_service__v"))
            .Select(a => (a, isTrainingQualification: a.a.qot.ApiName == "general_topic__v"))
            .Where(a => a.a.isServiceQualification || a.isTrainingQualification || a.a.a.a.a.a.isTopicFilterRule)
            .Select(a => (a,
                filterType: a.a.a.a.a.a.r.filter_type__v.WhitespaceToNull() ?? "optional_off__v"))
            .OrderBy(a => a.a.a.a.a.q.em_catalog_name__v)
            .Select(a => new Filter(a.filterType)
            {
                Name = a.a.a.a.a.q.em_catalog_name__v, QualificationID = a.a.a.a.a.a.qualificationID,
                IsServiceFilter = a.a.a.isServiceQualification
            })
            .ToArray();
    }

    /// <summary>
    /// Uses the first speaker_fields rule, or the built-in list when there is no rule or its value
    /// is null. The value is lowercased, split on ";;", trimmed, stripped of empty entries and
    /// deduplicated. For example, ";;CV;;cv ;;Services" gives "cv" and "services".
    /// </summary>
    public static IEnumerable<string> GetSpeakerFieldNames(MEMEvent @event, IEMDatabaseServiceProviding db)
    {
        return (EMUtils.FetchEventRules(@event, MEMEventRule.ObjectType.speaker_fields__v, db)
                   .FirstOrDefault()?.speaker_fields__v ?? ";;CV;;Services;;RecentEvents;;Training;;address__v;;em_speaker_status__v;;cap_remaining__v;;year_to_date_utilization__v;;")
               .ToLower()
               .Split(";;", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
               .Distinct();
    }

    [MemberNotNull(nameof(Columns))]
    private void LoadColumns(MEMEvent @event, IEMDatabaseServiceProviding db, IMetadataProvider metadata)
    {
        var nameField = new Field
        {
            Name = "name__v", Type = FieldType.String,
            Label = CommonMessageManager.NameMessage
        };

        var speakerFieldNames = GetSpeakerFieldNames(@event, db);

        // The join keeps list order and drops names that are not fields of em_speaker__v, such as
        // "cv" or "services" from the default list. id and name__v are excluded because the name
        // column is always added separately.
        var speakerFields = speakerFieldNames
            .Where(name => name != "id" && name != "name__v")
            .Join(metadata.GetObjectFields("em_speaker__v"), name => name, field => field.Name,
                (name, field) => field);

        // The name column is always at position 0. The other columns are numbered 1, 2, … in list
        // order.
        Columns =
        [
            new VMEMRecordSelector.Column(nameField, 0),
            ..speakerFields.Select((f, i) =>
            {
                var c = new VMEMRecordSelector.Column(f, i + 1);
                // The status column binds to the computed StatusIndicator rather than to the raw
                // field value.
                if (f.Name == "em_speaker_status__v") c.StatusBindingPath = nameof(SpeakerItem.StatusIndicator);
                return c;
            })
        ];
    }

    [MemberNotNull(nameof(Speakers))]
    private void LoadSpeakers(MEMEvent @event,
        IEMDatabaseServiceProviding db,
        IMetadataProvider metadata,
        Action<VMEMRecordSelector.Item> itemSelectionChanged)
    {
        // Event records can point at the event by either its server id or its mobile id, so both
        // are matched.
        var eventID = new[] { @event.id, @event.mobile_id__v };
        var eventPred = new EMPredicate("event__v", PredComp.In, eventID);

        var eventSpeakers = db.GetObjects<MEMEventSpeaker>("em_event_speaker__v", eventPred);
        var attendees = db.GetObjects<MEMAttendee>("em_attendee__v", eventPred);

        var qualificationTypes = metadata.GetObjectTypes("em_speaker_qualification__v",
            ObjectTypeFilter.IncludeMultipleTypesParentObject);
        // Keeps qualifications valid at the event start, with DateTime.MinValue when no start is
        // set. Service-type qualifications also need activated contracts. Each entry remembers
        // whether it is a service, for the later split into services and training.
        var profileQualifications = db.GetAllObjects<MEMSpeakerQualification>("em_speaker_qualification__v")
            .Where(sq => sq.IsValidForEventStartTime(@event.start_time__v ?? DateTime.MinValue))
            .Join(qualificationTypes,
                sq => sq.object_type__v,
                ot => ot.id,
                (sq, ot) => (sq, ot))
            .Select(a => (a, isService: a.ot.ApiName == "speaker_service__v"))
            .Where(a => !a.isService || a.a.sq.HasActivatedContracts)
            .Select(a => (a.a.sq, a.isService))
            .ToArray();

        // With no qualifying profile records, Filters is replaced by an empty array. No mandatory
        // filter can then exclude speakers, and every row gets no filterable IDs.
        if (!profileQualifications.Any())
        {
            Filters = [];
        }

        // Produces one (speaker, qualification) pair for each profile qualification that matches a
        // filter. A speaker can have several pairs.
        var qualificationFilters = profileQualifications
            .Join(Filters, pq => pq.sq.qualification__v, f => f.QualificationID,
                (pq, f) => (speakerID: pq.sq.speaker__v, qualificationID: f.QualificationID))
            .ToArray();

        // IsEnabled is false only for mandatory__v filters. These are applied here once, not
        // toggled in the UI.
        var mandatoryQualificationIDs = Filters.Where(f => f.IsEnabled is false).Select(f => f.QualificationID)
            .ToHashSet();

        // A speaker is kept only if the mandatory IDs are a subset of its filterable IDs, so an
        // empty mandatory set passes everyone. For example, with mandatory {A}, a speaker holding
        // A and B is kept with filterable IDs {B}, while a speaker holding only B is dropped.
        // IsAvailable is true when no attendee shares the speaker's account. Profile
        // qualifications split into services (true key) and training (false key). Rows are sorted
        // by the name column.
        Speakers = db.GetAllObjects<MEMSpeaker>("em_speaker__v")
            .GroupJoin(qualificationFilters, s => s.id, fq => fq.speakerID,
                (s, filterableQualifications) => (s, filterableQualifications))
            .Select(a => (a, filterableQualificationIDs: a.filterableQualifications.Select(fq => fq.qualificationID)))
            .Where(a => mandatoryQualificationIDs.IsSubsetOf(a.filterableQualificationIDs))
            .Select(a => (a,
                optionalQualificationIDs: a.filterableQualificationIDs.Except(mandatoryQualificationIDs)))
            .GroupJoin(eventSpeakers, a => new EquijoinKey(a.a.a.s), es => new EquijoinKey(es.speaker__v),
                (a, eventSpeaker) => (a, eventSpeaker))
            .GroupJoin(attendees, a => new EquijoinKey(a.a.a.a.s.account__v), a => new EquijoinKey(a.account__v),
                (a, attendee) => (a, attendee))
            .GroupJoin(profileQualifications, a => a.a.a.a.a.s.id, pq => pq.sq.speaker__v,
                (a, profileQualifications) => (a, profileQualifications))
            .Select(a => (a, qualificationsByService: a.profileQualifications.ToLookup(q => q.isService, q => q.sq)))
            .Select(a =>
            {
                var speaker = new SpeakerItem(a.a.a.a.a.a.a.s,
                    a.a.a.a.eventSpeaker.FirstOrDefault(),
                    Columns,
                    itemSelectionChanged)
                {
                    IsAvailable = !a.a.a.attendee.Any(),
                    ProfileServices = a.qualificationsByService[true].ToArray(),
                    ProfileTraining = a.qualificationsByService[false].ToArray(),
                    FilterableQualificationIDs = [..a.a.a.a.a.optionalQualificationIDs],
                };

                return speaker;
            })
            .Order<SpeakerItem>(Columns[0])
            .ToArray();
    }

    [DebuggerDisplay("{Name}")]
    public class Filter(string filterType) : IEMRecordFilter
    {
        /// <summary>
        /// optional_off__v starts unselected and any other type starts selected. mandatory__v is
        /// the only disabled type, so mandatory filters are never IsActive because LoadSpeakers
        /// already applied them.
        /// </summary>
        private readonly bool _originalSelection = filterType != "optional_off__v";
        public required string Name { get; init; }
        public required string QualificationID { get; init; }
        public required bool IsServiceFilter { get; init; }
        public bool IsSelected { get; set; } = filterType != "optional_off__v";
        public bool IsEnabled { get; } = filterType != "mandatory__v";

        public bool IsActive => IsEnabled && IsSelected;

        /// <summary>
        /// Compares against the initial selection, which Reset also restores.
        /// </summary>
        public bool IsChanged => IsSelected != _originalSelection;

        public void Reset() => IsSelected = _originalSelection;

        public override string ToString() => Name;
    }

    [DebuggerDisplay("{" + nameof(VMEMRecordSelector.Item.Label) + "}")]
    public class SpeakerItem : VMEMRecordSelector.Item
    {
        private static readonly Microsoft.UI.Xaml.Media.Imaging.SvgImageSource defaultAvatar =
            new(new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-avatar-genericspeaker.svg"));

        private static readonly Microsoft.UI.Xaml.Media.Imaging.SvgImageSource eligibleBadge =
            new(new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-badge-speaker-eligible.svg"));

        private static readonly Microsoft.UI.Xaml.Media.Imaging.SvgImageSource nominatedBadge =
            new(new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-badge-speaker-nominated.svg"));

        private static readonly Microsoft.UI.Xaml.Media.Imaging.SvgImageSource ineligibleBadge =
            new(new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-badge-speaker-ineligible.svg"));

        private static readonly Microsoft.UI.Xaml.Media.Imaging.SvgImageSource blankBadge = new();

        private readonly MEMSpeaker _speaker;
        private readonly Action<VMEMRecordSelector.Item> _selectionChanged;
        private string? _sortKey;
        private Microsoft.UI.Xaml.Media.ImageSource? _avatar;
        private Microsoft.UI.Xaml.Media.ImageSource? _badge;

        public required MEMSpeakerQualification[] ProfileServices;

        public required MEMSpeakerQualification[] ProfileTraining;

        public required HashSet<string> FilterableQualificationIDs;

        /// <summary>
        /// Selection is possible only for eligible__v speakers whose event-speaker record, if any,
        /// has no signature time.
        /// </summary>
        public SpeakerItem(MEMSpeaker speaker, MEMEventSpeaker? eventSpeaker,
            VMEMRecordSelector.Column[] columns, Action<VMEMRecordSelector.Item> selectionChanged) :
            base(columns, eventSpeaker is not null)
        {
            _speaker = speaker;
            _selectionChanged = selectionChanged;
            EventSpeaker = eventSpeaker;
            IsSelectionEnabled = _speaker.em_speaker_status__v == "eligible__v"
                                 && eventSpeaker?.signature_datetime__v is null;
        }

        internal override SObject Model => _speaker;

        internal MEMEventSpeaker? EventSpeaker { get; set; }

        public override bool IsSelectionEnabled { get; }

        protected override void SelectionChanged() => _selectionChanged(this);

        /// <summary>
        /// Changed when the current selection differs from whether the speaker already had an
        /// event-speaker record.
        /// </summary>
        internal override bool IsChanged
            => (EventSpeaker is not null) != IsSelected;

        /// <summary>
        /// Prefixes "1" for selectable rows and "0" for the rest, so the two groups sort apart. For
        /// example, "1Smith" and "0Adams". The key is built once on first read.
        /// </summary>
        public override string SortKey => _sortKey ??= $"{Convert.ToInt32(IsSelectionEnabled)}{Label}";

        public override Microsoft.UI.Xaml.Media.ImageSource? Avatar => _avatar ??= LoadAvatar();

        private Microsoft.UI.Xaml.Media.ImageSource LoadAvatar()
        {
            // Reads the photo's bytes from the attachment service. Only a non-empty array is
            // decoded. The bitmap is returned at once, before decoding finishes. In every other
            // case the default avatar is used.
            if (_speaker.photo_file__v is var filename && filename.IsSomething())
            {
                var downloadedBytes = ServiceLocator.Current.GetInstance<IAttachmentFieldService>()
                    .GetDownloadedBytesForFileHandle(filename);
                if (downloadedBytes is [_, ..])
                {
                    var bitmap = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage();
                    bitmap.ImageOpened += Bitmap_ImageOpened;
                    bitmap.ImageFailed += Bitmap_ImageFailed;
                    bitmap.SetSourceAsync(new MemoryStream(downloadedBytes).AsRandomAccessStream());

                    return bitmap;
                }
            }

            return defaultAvatar;
        }

        /// <summary>
        /// Whichever event fires first, both handlers are detached, so each bitmap is handled at
        /// most once.
        /// </summary>
        private void Bitmap_ImageOpened(object sender, Microsoft.UI.Xaml.RoutedEventArgs args)
        {
            var bitmap = (Microsoft.UI.Xaml.Media.Imaging.BitmapImage)sender;
            bitmap.ImageOpened -= Bitmap_ImageOpened;
            bitmap.ImageFailed -= Bitmap_ImageFailed;
        }

        /// <summary>
        /// Swaps the cached avatar for the default and raises a change notice so bindings reload.
        /// It then reuses the opened handler to detach both events.
        /// </summary>
        private void Bitmap_ImageFailed(object sender, Microsoft.UI.Xaml.ExceptionRoutedEventArgs args)
        {
            _avatar = defaultAvatar;
            OnPropertyChanged(nameof(Avatar));
            Bitmap_ImageOpened(sender, args);
        }

        /// <summary>
        /// eligible__v gives Success, nominated__v or approved__v gives Caution, any other
        /// non-empty status gives Critical, and a null or empty status gives Neutral.
        /// </summary>
        public EMStatusIndicator StatusIndicator => _speaker.em_speaker_status__v switch
        {
            "eligible__v" => EMStatusIndicator.Success,
            "nominated__v" or "approved__v" => EMStatusIndicator.Caution,
            { Length: > 0 } => EMStatusIndicator.Critical,
            _ => EMStatusIndicator.Neutral
        };

        /// <summary>
        /// Follows the same status mapping as StatusIndicator, with the blank badge for a null or
        /// empty status. The badge is cached on first read.
        /// </summary>
        public override Microsoft.UI.Xaml.Media.ImageSource? Badge => _badge ??= _speaker.em_speaker_status__v switch
        {
            "nominated__v" or "approved__v" => nominatedBadge,
            "eligible__v" => eligibleBadge,
            { } s when s.Length > 0 => ineligibleBadge,
            _ => blankBadge
        };

        /// <summary>
        /// True when the speaker holds every given optional qualification. An empty set always
        /// matches.
        /// </summary>
        public bool HasQualifications(ISet<string> qualificationIDs)
            => FilterableQualificationIDs.IsSupersetOf(qualificationIDs);

        public override string ToString() => Label;
    }
}
