namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// ProgressRing is the zero value.
/// </summary>
public enum ProgressControlType
{
    ProgressRing,
    ProgressBar,
    // The names WindowProvider.GetUserPromptInfoWithProgressControl asks for.
    Loadingring = ProgressRing,
    Progressline = ProgressBar
}
