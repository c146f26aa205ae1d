/*
 * Supplies an access token with environment and ID URLs, both of which can be replaced from
 * settings values.
 */
namespace MelneDor.HostApp.Applications.Interfaces {
    public interface IAccessTokenProvider
    {
        string AccessToken { get; }
        string EnvironmentUrl { get; }
        string IDUrl { get; }
        void UpdateValuesFromSettings(string environmentUrl, string idUrl);
    }
}
