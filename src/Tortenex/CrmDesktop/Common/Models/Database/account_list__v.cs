namespace Tortenex.CrmDesktop.Common.Models.Database;

/// <summary>
/// The 'account_list__v' object and the column names GetMyAccountsViewList reads from it.
/// </summary>
public static class account_list__v
{
    public const string NAME = "account_list__v";
    public const string _ID = "id";
    public const string _NAME__V = "name__v";
    public const string _ICON_NAME__V = "icon_name__v";
}
