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
    TortenexMeetingId
}
