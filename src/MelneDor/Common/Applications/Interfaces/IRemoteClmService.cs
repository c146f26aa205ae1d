/*
 * Creates, cancels, fetches and closes a remote CLM session for a presentation and an account. It
 * publishes availability, open, share-modal and active flags, each as a current bool alongside an
 * IObservable<bool>. PresentationStarted reports a presentation starting or stopping by id.
 * OnAppClose is awaited when the app closes.
 */
using System;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using Account = MelneDor.Common.Applications.Services.Account;

namespace MelneDor.Common.Applications.Interfaces;

public interface IRemoteClmService
{
    Task<IRemoteClmSession> CreateSession(string presId, string presName, Account account);
    void CancelCreateSession();
    IRemoteClmSession GetSession();
    Task CloseSession();
    bool IsRemoteClmAvailable { get; }
    IObservable<bool> IsRemoteClmAvailableObservable { get; }
    bool IsRemoteClmSessionOpen { get; }
    IObservable<bool> IsRemoteClmSessionOpenObservable { get; }
    bool IsRemoteClmSessionShareModalOpen { get; }
    IObservable<bool> IsRemoteClmSessionShareModalOpenObservable { get; }
    void PresentationStarted(string presId, bool isStarted);
    bool IsRemoteClmSessionActive { get; }
    IObservable<bool> IsRemoteClmSessionActiveObservable { get; }
    Task OnAppClose();
}
