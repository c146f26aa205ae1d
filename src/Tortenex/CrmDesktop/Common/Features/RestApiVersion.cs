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
    // The names BaseRestApiClient reads v2, v3 and v4 under, sending them to api/v2/, api/v3/ and api/v4/ (v2 only
    // with IsVersion2RestApis); and the version the Microsoft sign-in client names, which goes to api/v1/.
    v21 = v2,
    v22 = v3,
    v23 = v4,
    V25_3,
    // The names the remote-meeting client passes.
    Version1 = v1,
    Version2 = v2,
    Version3 = v3
}
