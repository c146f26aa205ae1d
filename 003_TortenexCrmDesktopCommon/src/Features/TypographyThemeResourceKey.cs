namespace Tortenex.CrmDesktop.Common.Features
{
    /// <summary>
    /// Member names must match style resource keys exactly, so keep the spelling.
    /// </summary>
    public enum TypographyThemeResourceKey
    {
        CaptionTextBlockStyle,
        BodyTextBlockStyle,
        BodyStrongTextBlockStyle,
        HeaderTextBlockStyle,
        SubtitleTextBlockStyle,
        TitleTextBlockStyle,
        TitleLargeTextBlockStyle,
        DisplayTextBlockStyle
    }
}
