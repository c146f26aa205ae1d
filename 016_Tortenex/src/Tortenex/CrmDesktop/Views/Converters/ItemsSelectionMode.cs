namespace Tortenex.CrmDesktop.Views.Converters;

/// <summary>
/// How many items a list lets the user select: one, or several. DataGridSelectionModeConverter and
/// ItemsViewSelectionModeConverter map it to the controls' own selection modes.
/// </summary>
public enum ItemsSelectionMode
{
    Single,
    Multi
}
