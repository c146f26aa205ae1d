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
    // Names callers pass where they want no status filter: MetadataProvider.GetObjectTypes lists
    // these unfiltered, as it does All.
    None,
    Default,
    RecordTypesOnly,
    IgnoreAttemptingToModifyDefaultObjectType,
}
