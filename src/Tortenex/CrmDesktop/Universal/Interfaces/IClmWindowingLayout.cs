namespace Tortenex.CrmDesktop.Universal.Interfaces;

/// <summary>
///     CLM windowing layout interface
/// </summary>
public interface IClmWindowingLayout
{
    /// <summary>
    /// As a static member this is reached only as IClmWindowingLayout.IsSingleWindow, not through
    /// an instance, and it is always false.
    /// </summary>
    public static bool IsSingleWindow => false;
}
