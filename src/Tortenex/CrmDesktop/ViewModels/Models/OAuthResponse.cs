/*
 * Carries the access and refresh tokens with the environment and identity URLs from a sign-in. The
 * constructor leaves IsTokenStored false.
 */
namespace Tortenex.CrmDesktop.ViewModels.Models;

public class OAuthResponse
{
    public OAuthResponse(string accessToken, string refreshToken, string environmentUrl, string identityUrl)
    {
        AccessToken = accessToken;
        RefreshToken = refreshToken;
        EnvironmentUrl = environmentUrl;
        IdentityUrl = identityUrl;
    }

    public string AccessToken { get; set; }

    public string RefreshToken { get; set; }

    public string EnvironmentUrl { get; set; }

    public string IdentityUrl { get; set; }

    public bool IsTokenStored { get; set; }
}
