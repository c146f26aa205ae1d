namespace Tortenex.CrmDesktop.Views.Converters;

/// <summary>
/// The app's selection mode for a list of items: one at a time, or several (see the selection mode converters).
/// </summary>
public enum ItemsSelectionMode
{
    Single,
    Multi
}
