namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// Standard is the zero value, so an unset dialog is standard size.
/// </summary>
public enum DialogSize
{
    Standard,
    Small,
    Tall,
    Wide,
    ExtraTall,
    ExtraWide,
    TallAndWide,
    ExtraTallAndWide
}
