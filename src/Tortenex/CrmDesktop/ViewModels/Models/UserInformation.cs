/*
 * Newtonsoft.Json mapping of a user profile, using snake_case JSON names such as user_id and
 * display_name. UserId is backed by the _userId field declared at the bottom, and its accessors
 * add no extra logic.
 */
using Tortenex.CrmDesktop.Services.Interfaces;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Wrappers;
using Newtonsoft.Json;

namespace Tortenex.CrmDesktop.ViewModels.Models;

public class UserInformation
{
    [JsonProperty("user_id")]
    public string UserId
    {
        get => _userId;
        set => _userId = value;
    }

    [JsonProperty("organization_id")]
    public string OrganizationId { get; set; }

    [JsonProperty("username")]
    public string UserName { get; set; }

    [JsonProperty("nick_name")]
    public string NickName { get; set; }

    [JsonProperty("display_name")]
    public string DisplayName { get; set; }

    [JsonProperty("email")]
    public string Email { get; set; }

    [JsonProperty("first_name")]
    public string FirstName { get; set; }

    [JsonProperty("last_name")]
    public string LastName { get; set; }

    private string _userId;
}
