/*
 * Logs a send-presentation flow: setup with account selection, short-link requests, recent
 * accounts, and completion or cancellation.
 */
namespace MelneDor.Common.Applications.Interfaces;

public interface ISendPresentationLogService
{
    void InitSendPresentationLog(string engageLinkAccountSelection);
    void OnGenerateShortLink(bool isRequestStarted);
    void OnRecentAccountsInitiated();
    void OnSendPresentationCompleted(bool isCancelled);
}
