namespace Tortenex.CrmDesktop.Common.Interfaces.Core;

/// <summary>
/// All ignores the status of an object type, Active keeps active ones, and Available keeps those
/// the user may pick.
/// </summary>
public enum ObjectTypeFilter
{
    All,
    Active,
    Available,
    // Creatable keeps the types a new record may take; DcrOnly and NotDcrDefined choose the
    // account types for matching with or without data change requests (TortenexAccountSettingsProvider).
    Creatable,
    DcrOnly,
    NotDcrDefined,
}
