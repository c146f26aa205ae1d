namespace Tortenex.CrmDesktop.Common.Models.Database;

/// <summary>
/// Generated class based off the 'view__v' record from Vault
/// </summary>
public class view__v
{
    // Column names and the account-location source value, as GetMyAccountsViewList queries them.
    public const string _ID = "id";
    public const string _NAME__V = "name__v";
    public const string _SOURCE__V = "source__v";
    public const string SOURCE_ACCOUNT_LOCATION__V = "account_location__v";

    public string ownerid__v { get; set; }
    public string public__v { get; set; }
    public string profile__v { get; set; }
    public string source__v { get; set; }
    public string id { get; set; } = string.Empty;
    public string name__v { get; set; } = string.Empty;
}
