namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// NONE is set to 0 explicitly so that a default value means no blur.
/// </summary>
public enum ClmBlurType
{
    NONE = 0,
    PRESENTATION_UNAVAILABLE,
    MEDIA_UNAVAILABLE_INTERACTION,
    MEDIA_HAS_BEEN_UPDATED,
    CLM_NAV_BAR_HIDE_CONTENT,
    OFFLINE,
    // The player is blurred until the call starts.
    CALL_NOT_STARTED
}
