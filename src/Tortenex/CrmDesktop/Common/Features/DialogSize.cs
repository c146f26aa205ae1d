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
    ExtraTallAndWide,
    // Sizes that the dialogs' callers and DialogSizeCalculator name; added after the first ones so those keep their values.
    Default,
    XTraSmall,
    Medium,
    Large,
    ExtraLarge,
    Regular,
    Auto,
    Flex,
    Default700Width,
    WideMedium,
    WideLarge,
    TallMedium,
    TallLarge,
    LargeMedium,
    LargeLarge
}
