/*
 * Kinds of error when creating or editing a record: missing, locked, or lacking permission.
 */
namespace Tortenex.CrmDesktop.Common.Features
{
    public enum CreateEditErrorType
    {
        Missing,
        Locked,
        NoPermissions,
        // The names WindowProvider.ShowOpenErrorDialog reads.
        MissingData = Missing,
        InsufficientAccess = NoPermissions
    }
}
