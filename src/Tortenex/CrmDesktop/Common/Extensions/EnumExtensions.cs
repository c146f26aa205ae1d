using Tortenex.CrmDesktop.Common.Features;

namespace Tortenex.CrmDesktop.Common.Extensions;

public static class EnumExtensions
{
    /// <summary>
    /// Converts the <see cref="VObjectName"/> to a string value.
    /// </summary>
    /// <returns></returns>
    public static string ToVaultObjectString(this VObjectName vObjectName)
    {
        // Unlisted members map to an empty string instead of throwing, so callers must check. The
        // strings must match the server names exactly.
        return vObjectName switch
        {
            VObjectName.Account => "account__v",
            VObjectName.Address => "address__v",
            VObjectName.ChildAccount => "child_account__v",
            VObjectName.DataChangeRequest => "data_change_request__v",
            VObjectName.DataChangeRequestLine => "data_change_request_line__v",
            _ => string.Empty
        };
    }

    /// <summary>
    /// Converts the <see cref="VObjectTypeName"/> to a string value.
    /// </summary>
    /// <returns></returns>
    public static string ToVaultObjectTypeString(this VObjectTypeName vObjectTypeName, VObjectName vObjectName)
    {
        // Members without a case here yield an empty string.
        return vObjectTypeName switch
        {
            VObjectTypeName.Account => "account__v",
            VObjectTypeName.Address => "address__v",
            VObjectTypeName.ChildAccount => "child_account__v",
            VObjectTypeName.DataChangeRequest => "data_change_request__v",
            _ => string.Empty
        };
    }

    /// <summary>
    /// Converts the <see cref="VFieldName"/> to a string value.
    /// </summary>
    /// <returns></returns>
    public static string ToVaultFieldString(this VFieldName vFieldName, VObjectName vObjectName)
    {
        // Only MobileId has a server name. Every other field yields an empty string.
        return vFieldName switch
        {
            VFieldName.MobileId => "mobile_id__v",
            _ => string.Empty
        };
    }
}
