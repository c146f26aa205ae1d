namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// v1 is the zero value; names read like URL segments.
/// </summary>
public enum RestApiVersion
{
    v1,
    v2,
    v3,
    v4,
    // The versions BaseRestApiClient sends under api/v2/, api/v3/ and api/v4/ (v21 only with IsVersion2RestApis),
    // and the version the Microsoft sign-in client names; any other value goes to api/v1/.
    v21,
    v22,
    v23,
    V25_3,
    // The names the remote-meeting client passes.
    Version1 = v1,
    Version2 = v2,
    Version3 = v3
}
