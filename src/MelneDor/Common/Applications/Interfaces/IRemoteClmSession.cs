/*
 * One remote CLM session: it connects the presenter, opens a presentation, moves to a slide by
 * index and gives the presenter URL. Callers attach presenter-state, slide-change and participant
 * join and leave handlers through settable properties. They can read open, connecting,
 * presenter-connected and socket-lost state; the last two are also observables.
 */
using System.Collections.Generic;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;

namespace MelneDor.Common.Applications.Interfaces;

public interface IRemoteClmSession
{
    Task ConnectPresenter();
    Task<bool> OpenPresentation(IRemoteClmPresentationInfo presInfo);
    string GetPresenterUrl();
    Task GoToSlide(int slideIdx, bool forceSelection = false);
    EventHandler<PresenterStates> PresenterStateHandler  {get; set; }
    EventHandler<int> SlideChangedHandler { get; set; }
    EventHandler<IRemoteClmParticipant> ParticipantJoinedHandler { get; set; }
    EventHandler<IRemoteClmParticipant> ParticipantLeftHandler { get; set; }
    IRemoteClmSessionInfo SessionInfo { get; }
    bool IsOpen { get; }
    bool IsConnecting { get; }
    bool IsPresenterConnected { get; }
    IObservable<bool> IsPresenterConnectedObservable { get; }
    bool IsSocketConnectionLost { get; }
    IObservable<bool> IsSocketConnectionLostObservable { get; }
    IEnumerable<IRemoteClmParticipant> Participants { get; }
    IRemoteClmPresentationInfo ActivePresentationInfo { get; }
}
