using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using SeltaVo.Metadata;
using SeltaVo.Model;
using Tortenex.CrmDesktop.Common.Features;

namespace ClmPlayer.Utils;

/// <summary>
/// Times the slide that one player shows. When a slide's viewing ends (another slide starts, the player session or
/// the call session ends, or the time viewed so far is recorded), a viewing of at least the minimum duration marks
/// the key message viewed, and, while a call or preview runs and the player presents, it is added to the call as a
/// call key message with its start time, duration, order and the reaction chosen for it.
/// </summary>
public class KeyMessageTracker : IKeyMessageTracker
{
    private readonly ILogWrapper _logger;
    private readonly ICallReportService _callReportService;
    private readonly ICallKeyMessageTracker _callKeyMessageTracker;
    private readonly IMinSlideViewingDuration _minSlideViewingDuration;

    // This player's own viewed key messages and sub-presentations: the same bookkeeping as a call's history.
    private readonly CallKeyMessageTracker _viewed = new();
    private readonly object _lock = new();

    // The slide being viewed: when its viewing started, the time viewed before the last pause, and since when it
    // runs again (null while paused).
    private LogicalKeyMessage _currentKeyMessage;
    private LogicalPresentation _currentPresentation;
    private DateTime _viewStart;
    private TimeSpan _viewedBeforePause;
    private DateTime? _runningSince;

    public KeyMessageTracker(ILogWrapper logger, ICallReportService callReportService,
        ICallKeyMessageTracker callKeyMessageTracker, IMinSlideViewingDuration minSlideViewingDuration)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _callReportService = callReportService ?? throw new ArgumentNullException(nameof(callReportService));
        _callKeyMessageTracker = callKeyMessageTracker ?? throw new ArgumentNullException(nameof(callKeyMessageTracker));
        _minSlideViewingDuration = minSlideViewingDuration ?? throw new ArgumentNullException(nameof(minSlideViewingDuration));
    }

    public event EventHandler<string> KeyMsgViewedEvent;

    public CallKeyMessageReaction CurrentReaction { get; set; }

    public ClmPresentState PresentMode { get; set; }

    public List<string> DisabledPresentations { get; } = new();

    public PlayerType PresentationType { get; set; }

    public object CurrentPresId
    {
        get
        {
            lock (_lock)
            {
                return _currentPresentation?.Id;
            }
        }
    }

    public SharingStatus CurrentSharingStatus { get; private set; } = SharingStatus.NotSharing;

    public ClmPresentState InitialPresentModeOnShareStarted { get; private set; }

    /// <summary>
    /// A sub-presentation whose slides have all been viewed counts as viewed.
    /// </summary>
    public void InitViewedSubpresentations(IEnumerable<LogicalPresentation> subPresentations)
    {
        if (subPresentations == null)
        {
            return;
        }

        foreach (var subPresentation in subPresentations.Where(x => x != null))
        {
            var slides = subPresentation.ExistingPresentationSlides;
            if (slides != null && slides.Count > 0 && slides.All(x => x.KeyMessage != null && IsKeyMsgViewed(x.KeyMessage.KeyMessageId)))
            {
                MarkSubPresAsViewed(subPresentation.Id);
            }
        }
    }

    public bool IsKeyMsgViewed(string keyMsgId) => _viewed.IsKeyMsgViewed(keyMsgId);

    public bool IsSubPresViewed(string presId) => _viewed.IsSubPresViewed(presId);

    public void MarkSubPresAsViewed(string presId) => _viewed.MarkSubPresAsViewed(presId);

    /// <summary>
    /// Ends the viewing of the slide shown so far and starts timing the given one; its reaction starts unset.
    /// </summary>
    public async Task StartViewingNewSlide(LogicalKeyMessage keyMessage, LogicalPresentation pres)
    {
        await RecordCurrentViewing(keepViewing: false);

        lock (_lock)
        {
            _currentKeyMessage = keyMessage;
            _currentPresentation = pres;
            _viewStart = DateTime.Now;
            _viewedBeforePause = TimeSpan.Zero;
            _runningSince = keyMessage == null ? null : _viewStart;
        }

        CurrentReaction = CallKeyMessageReaction.None;
    }

    /// <summary>
    /// Stops the clock of the given slide (when it is the one being viewed); the time viewed so far is kept.
    /// </summary>
    public void PauseViewingSlide(LogicalKeyMessage keyMessage, LogicalPresentation pres)
    {
        lock (_lock)
        {
            if (!IsCurrent(keyMessage, pres) || _runningSince == null)
            {
                return;
            }

            _viewedBeforePause += DateTime.Now - _runningSince.Value;
            _runningSince = null;
        }
    }

    /// <summary>
    /// Runs the clock of the paused slide again; a slide other than the one being viewed starts a new viewing.
    /// </summary>
    public async Task ResumeViewingSlide(LogicalKeyMessage keyMessage, LogicalPresentation pres)
    {
        lock (_lock)
        {
            if (IsCurrent(keyMessage, pres))
            {
                _runningSince ??= DateTime.Now;
                return;
            }
        }

        await StartViewingNewSlide(keyMessage, pres);
    }

    public async Task OnClmPlayerSessionEnd()
    {
        await RecordCurrentViewing(keepViewing: false);
    }

    /// <summary>
    /// The viewing so far belongs to the call that ends; the slide that stays shown is timed anew.
    /// </summary>
    public async Task OnCallSessionEnd()
    {
        await RecordCurrentViewing(keepViewing: true);
    }

    /// <summary>
    /// Time viewed before the call started does not count for the call: the slide shown is timed from now.
    /// </summary>
    public void OnCallSessionStart()
    {
        lock (_lock)
        {
            RestartClock();
        }
    }

    public void UpdateZoomSharingStatus(SharingStatus status)
    {
        if (status == SharingStatus.Sharing && CurrentSharingStatus != SharingStatus.Sharing)
        {
            InitialPresentModeOnShareStarted = PresentMode;
        }

        CurrentSharingStatus = status;
    }

    /// <summary>
    /// Records the time the current slide has been viewed so far; its viewing goes on and is timed from now.
    /// </summary>
    public async Task RecordSlideViewed()
    {
        await RecordCurrentViewing(keepViewing: true);
    }

    private bool IsCurrent(LogicalKeyMessage keyMessage, LogicalPresentation pres)
    {
        return _currentKeyMessage != null && keyMessage != null &&
               _currentKeyMessage.KeyMessageId == keyMessage.KeyMessageId &&
               _currentPresentation?.Id == pres?.Id;
    }

    private void RestartClock()
    {
        var now = DateTime.Now;
        _viewStart = now;
        _viewedBeforePause = TimeSpan.Zero;
        if (_runningSince != null)
        {
            _runningSince = now;
        }
    }

    private async Task RecordCurrentViewing(bool keepViewing)
    {
        LogicalKeyMessage keyMessage;
        LogicalPresentation presentation;
        DateTime viewStart;
        TimeSpan viewed;
        lock (_lock)
        {
            keyMessage = _currentKeyMessage;
            presentation = _currentPresentation;
            viewStart = _viewStart;
            viewed = _viewedBeforePause + (_runningSince == null ? TimeSpan.Zero : DateTime.Now - _runningSince.Value);

            if (keepViewing)
            {
                RestartClock();
            }
            else
            {
                _currentKeyMessage = null;
                _currentPresentation = null;
                _runningSince = null;
                _viewedBeforePause = TimeSpan.Zero;
            }
        }

        if (keyMessage == null || presentation == null || DisabledPresentations.Contains(presentation.Id))
        {
            return;
        }

        var seconds = (long)viewed.TotalSeconds;
        if (!_minSlideViewingDuration.IsMinDuration(seconds))
        {
            return;
        }

        MarkKeyMessageViewed(keyMessage.KeyMessageId);

        if (PresentMode == ClmPresentState.Normal || !(_callReportService.IsCallModeEnabled || _callReportService.IsCallModeEnding || _callReportService.IsPreviewMode))
        {
            return;
        }

        try
        {
            _callKeyMessageTracker.MarkKeyMsgAsViewed(keyMessage.KeyMessageId);
            await _callReportService.AddCallKeyMessage(CreateCallKeyMessage(keyMessage, presentation, viewStart, seconds), keyMessage.MediaThumbFilePath);
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    private void MarkKeyMessageViewed(string keyMessageId)
    {
        if (keyMessageId == null)
        {
            return;
        }

        bool added;
        lock (_lock)
        {
            added = !_viewed.IsKeyMsgViewed(keyMessageId);
            if (added)
            {
                _viewed.MarkKeyMsgAsViewed(keyMessageId);
            }
        }

        if (added)
        {
            KeyMsgViewedEvent?.Invoke(this, keyMessageId);
        }
    }

    private MCallKeyMessage CreateCallKeyMessage(LogicalKeyMessage keyMessage, LogicalPresentation presentation, DateTime viewStart, long seconds)
    {
        return new MCallKeyMessage
        {
            clm_id__v = keyMessage.MediaFileName,
            display_order__v = _callReportService.GetNextCallKeyMessageOrder(),
            presentation_id__v = presentation.PresentationId,
            start_time__v = viewStart,
            reaction__v = ReactionValue(CurrentReaction),
            key_message__v = keyMessage.KeyMessageId,
            name__v = "",
            key_message_name__v = keyMessage.Name,
            duration__v = seconds,
            slide_version__v = keyMessage.SlideVersion,
            detail_group__v = keyMessage.DetailGroup,
            segment__v = keyMessage.Segment,
            slide_document__v = keyMessage.DocumentBackingObject?.id,
            clm_presentation__v = presentation.Id,
            clm_presentation_name__v = presentation.Name,
            clm_presentation_version__v = presentation.Version
        };
    }

    private static string ReactionValue(CallKeyMessageReaction reaction)
    {
        return reaction switch
        {
            CallKeyMessageReaction.Positive => ConstantsAPI.PICKLIST_REACTION_POSITIVE,
            CallKeyMessageReaction.Neutral => ConstantsAPI.PICKLIST_REACTION_NEUTRAL,
            CallKeyMessageReaction.Negative => ConstantsAPI.PICKLIST_REACTION_NEGATIVE,
            _ => null
        };
    }
}
