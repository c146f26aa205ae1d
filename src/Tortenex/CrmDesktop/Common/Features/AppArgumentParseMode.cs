namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// Strict mode will not parse unnecessary Engage arguments
/// Partial mode will parse as many valid arguments as it can and skip those with invalid values
/// </summary>
public enum AppArgumentParseMode
{
    /// <summary>
    /// Default is the first member and so the zero value of an unset field.
    /// </summary>
    Default,
    Partial,
    Strict
}
