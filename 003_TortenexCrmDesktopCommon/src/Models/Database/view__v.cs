namespace Tortenex.CrmDesktop.Common.Models.Database;

/// <summary>
/// Generated class based off the 'view__v' record from Vault
/// </summary>
public class view__v
{
    public string ownerid__v { get; set; }
    public string public__v { get; set; }
    public string profile__v { get; set; }
    public string source__v { get; set; }
    public string id { get; set; } = string.Empty;
    public string name__v { get; set; } = string.Empty;
}
