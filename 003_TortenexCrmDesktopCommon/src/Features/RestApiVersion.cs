namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// v1 is the zero value; names read like URL segments.
/// </summary>
public enum RestApiVersion
{
    v1,
    v2,
    v3,
    v4
}
