/*
 * Settable application settings: connection choice, URLs, first-run and display flags and hardware
 * acceleration. It also holds session values such as user, vault and last-used date.
 * IAppSettingsService exposes an instance alongside its read and save methods.
 */
namespace Tortenex.CrmDesktop.Common.Interfaces.Services;

public interface IAppSettingsProvider
{
    string SelectedConnectionName { get; set; }
    string CustomConnections { get; set; }
    bool IsFirstRun { get; set; }
    string AuthTokenUrl { get; set; }
    string AuthorizationDomain { get; set; }
    string MinimumVersionFileUrl { get; set; }
    bool IsStartSlideshowWindowed { get; set; }
    HardwareAccelerationInfo HardwareAcceleration { get; set; }
    bool AlwaysStartPresenterView { get; set; }

    // Session
    System.DateTime LastUsedDate { get; set; }
    string UserName { get; set; }
    string VaultDns { get; set; }
    string VaultId { get; set; }
    string UserId { get; set; }
    string VSession { get; set; }
    string UserInformation { get; set; }
    string GetUserInfo { get; set; }
    string IdUrl { get; set; }
    string EnvironmentUrl { get; set; }
    System.Collections.Generic.List<string> SearchHistory { get; set; }
    string UpdatePath { get; set; }
    string[] ArgsToProcess { get; set; }
    System.Version DeclinedUpdateVersion { get; set; }
    string ClmDeviceId { get; set; }
    /// <summary>
    /// This is the only nullable date here, so an unset value differs from a default, unlike
    /// LastUsedDate.
    /// </summary>
    System.DateTime? LastAppUpgradedDatetime { get; set; }
}
