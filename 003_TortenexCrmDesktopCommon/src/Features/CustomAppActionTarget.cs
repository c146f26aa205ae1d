namespace Tortenex.CrmDesktop.Common.Features
{
    /// <summary>
    /// Members correspond to the MediaLibrary, Slide and Engage custom action strings.
    /// </summary>
    public enum CustomAppActionTarget
    {
        MediaLibrary,
        Slide,
        Engage
    }
}
