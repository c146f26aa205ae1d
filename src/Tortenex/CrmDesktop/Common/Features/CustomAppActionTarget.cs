namespace Tortenex.CrmDesktop.Common.Features
{
    /// <summary>
    /// Members correspond to the MediaLibrary, Slide and Engage custom action strings.
    /// </summary>
    public enum CustomAppActionTarget
    {
        MediaLibrary,
        Slide,
        Engage,
        // Deep links that open CLM media (AppArgumentService reads their ClmUrl and contexts).
        ClmMedia,
        Cobrowse,
        BuildInCLM,
        // The presentation being shown live (MyInsights asks it for its next key message).
        Live
    }
}
