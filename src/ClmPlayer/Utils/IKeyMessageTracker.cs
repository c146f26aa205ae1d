/*
 * Tracks slide viewing for a call: current reaction, present mode, viewed sub-presentations and
 * key messages, sharing status and player type. It offers start, pause, resume and record
 * operations per key message and presentation, plus session start and end hooks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Models;
using Tortenex.CrmDesktop.Common.Features;

namespace ClmPlayer.Utils;

public interface IKeyMessageTracker
{
    CallKeyMessageReaction CurrentReaction { get; set; }
    ClmPresentState PresentMode { get; set; }

    void InitViewedSubpresentations(IEnumerable<LogicalPresentation> subPresentations);

    bool IsKeyMsgViewed(string keyMsgId);

    /// <summary>
    /// Passes a string, the same type IsKeyMsgViewed takes as its key-message id.
    /// </summary>
    event EventHandler<string> KeyMsgViewedEvent;

    bool IsSubPresViewed(string presId);

    void MarkSubPresAsViewed(string presId);

    Task StartViewingNewSlide(LogicalKeyMessage keyMessage, LogicalPresentation pres);

    /// <summary>
    /// Pause is synchronous but resume returns a Task; both take the same key message and
    /// presentation pair.
    /// </summary>
    public void PauseViewingSlide(LogicalKeyMessage keyMessage, LogicalPresentation pres);

    public Task ResumeViewingSlide(LogicalKeyMessage keyMessage, LogicalPresentation pres);

    List<string> DisabledPresentations { get; }

    PlayerType PresentationType { get; set; }

    /// <summary>
    /// Typed as object, unlike the string ids taken by the other members.
    /// </summary>
    object CurrentPresId { get; }

    Task OnClmPlayerSessionEnd();

    Task OnCallSessionEnd();

    void OnCallSessionStart();

    void UpdateZoomSharingStatus(SharingStatus status);
    Task RecordSlideViewed();
    SharingStatus CurrentSharingStatus { get; }
    ClmPresentState InitialPresentModeOnShareStarted { get; }
}
