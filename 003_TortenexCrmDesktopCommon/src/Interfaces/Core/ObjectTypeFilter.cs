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
}
