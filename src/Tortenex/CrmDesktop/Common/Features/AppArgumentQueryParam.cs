namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// None is the zero value, used when no query parameter applies.
/// </summary>
public enum AppArgumentQueryParam
{
    None,
    UserId,
    VaultId,
    AccessToken,
    RefreshToken,
    InstanceUrl,
    Code,
    Id,
    MeetingId,
    CallId,
    RemoteMeetingId,
    SecurityToken,
    UserName,
    BaseApiAddress,
    MCServerUrl,
    MCContextRoot,
    Password,
    Endpoint,
    PresentationId,
    KeyMessageMediaFileName,
    AccountId,
    ObjectType,
    ParentObjectType,
    ParentObjectId,
    TortenexMeetingId,
    // The CLM media deep link's parameters (AppArgumentService.TryParseCustomAppAction).
    ClmUrl,
    ClmMediaContextId,
    ClmPresentationContext,
    // The names AppArgumentService reads a session launch under; each is the parameter above
    // that carries that value.
    UserAccessToken = AccessToken,
    UserRefreshToken = RefreshToken,
    BaseApiUrl = BaseApiAddress,
    SessionToken = SecurityToken,
    MeetingContextUrl = MCServerUrl,
    MeetingContextContextRoot = MCContextRoot
}
