/*
 * Microsoft integration sign-in: fetches pre-auth data, launches the auth flow for an integration
 * product, checks Graph authentication and handles the auth response for a dialog target.
 */
namespace Tortenex.CrmDesktop.Common.Interfaces.Services;

using System.Threading.Tasks;
using DataModelsShared.RemoteMeeting;
using Tortenex.CrmDesktop.Common.Features;

public interface IMSIntegrationAuthService : IService
{
    Task<MSIntPreAuthResponse> GetMSIntPreAuth();

    bool HasUserAttemptedMSGraphAuth { get; }

    Task LaunchMSIntegrationServiceAuthAsync(string microsoftAuthServerURL, MSIntegrationProduct activationType, bool isInitialSignInRequest = false);

    Task<bool> IsUserMSGraphAuthenticated(bool requestFromMySchedule = false);

    Task OnMSAuthResponse(AppActivationTarget dialogTarget);
}
