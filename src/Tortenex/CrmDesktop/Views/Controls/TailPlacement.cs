namespace Tortenex.CrmDesktop.Views.Controls;

/// <summary>
/// The side of a <see cref="TailContainer"/> that its tail points out of; Unknown draws no tail side yet.
/// </summary>
public enum TailPlacement
{
    Unknown,
    Top,
    Bottom,
    Left,
    Right
}
