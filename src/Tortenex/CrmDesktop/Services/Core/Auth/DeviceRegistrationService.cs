/*
 * Registers this Windows machine as a device with the vault by posting its model, name,
 * application and version to the devices endpoint, authorised with the given session id. A success
 * response stores the device id as a credential and returns it. Any failure is logged, the current
 * user's tokens are deleted and revoked, and null is returned.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using MelneDor.Common.Applications;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces.Models.Auth;
using MelneDor.Common.Wrappers;
using SeltaVo.Service;

namespace Tortenex.CrmDesktop.Services.Core.Auth;

/// <summary>
/// Registers a host device with a multichannel-enabled vault
/// </summary>
public sealed class DeviceRegistrationService(AuthSettings authSettings, IAuthTokenService tokenService, ILogWrapper logger, IAuthProvider authProvider)
{
    // Constants
    private const string DeviceRegistrationApplication = "VaultCrm";

    // Fields
    private readonly AuthSettings _authSettings = authSettings;
    private readonly IAuthTokenService _tokenService = tokenService;
    private readonly ILogWrapper _logger = logger;
    private readonly IAuthProvider _authProvider = authProvider;

    /// <summary>
    /// Shared HTTP client instance from HttpClientInstanceAuth rather than one per service.
    /// </summary>
    private readonly HttpClientWithProxyCredentials _httpClient = HttpClientInstanceAuth.Instance;

    /// <summary>
    /// Constant to register windows devices
    /// </summary>
    private const string DeviceType = "Windows";

    /// <summary>
    /// Register device for current user
    /// </summary>
    /// <param name="vault">Vault url</param>
    /// <param name="deviceId">Device id to register</param>
    /// <param name="sessionId">Session Id for vault</param>
    public async Task<string> RegisterDevice(Tortenex.CrmDesktop.Common.Models.Auth.Vault vault, string deviceId, string sessionId)
    {
        try
        {
            Version version = Assembly.GetEntryAssembly().GetName().Version;
            // The device id is the last path segment, and the API version setting selects the
            // versioned path.
            var msVaultDevicesUrl = $"{vault.Url}/{_authSettings.ApiVersion}/devices/{deviceId}";
            // Despite the variable name, these pairs go in the form-encoded request body, not in
            // the headers.
            var customRequestHeaders = new Dictionary<string, string>
            {
                { "device_model", RuntimeInformation.OSDescription },
                { "device_type", DeviceType },
                { "device_name", Environment.MachineName },
                { "application", DeviceRegistrationApplication },
                { "application_version", $"{version.Major}.{version.Minor}.{version.Build}" }
            };

            // Initialize the HTTP request message
            HttpRequestMessage requestMessage = new()
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(msVaultDevicesUrl),
                Headers =
                {
                    { "Authorization", sessionId},
                    { "X-VaultAPI-ClientId", _authSettings.ApiClientId }
                },
                Content = new FormUrlEncodedContent(customRequestHeaders)
            };

            // Non-2xx responses throw from EnsureSuccessStatusCode and end in the catch block,
            // with the same cleanup as a failed status.
            var httpResponse = await _httpClient.SendAsync(requestMessage);

            httpResponse.EnsureSuccessStatusCode();

            var result = await httpResponse.Content.ReadAsStringAsync();
            var jobject = JObject.Parse(result);
            // A 2xx reply still counts as failure unless responseStatus equals "success", compared
            // ignoring case; a missing field gives null and fails.
            var status = jobject?.Value<string>("responseStatus");

            bool isSuccessful = string.Equals(status, "success", StringComparison.OrdinalIgnoreCase);
            if (!isSuccessful)
            {
                _logger.Error("Device Registration Failed: no success in response: " + result + ".", false);
                await _tokenService.DeleteAndRevokeForCurrentUser();
                return null;
            }
            // Store device id
            await _tokenService.StoreCredentialAsync(CredentialType.VaultDeviceId, deviceId);

            return deviceId;
        }
        catch (Exception ex)
        {
            // Covers HTTP errors, unparsable JSON and credential storage failures alike.
            _logger.Error($"Device Registration Failed: {ex}", false);
            await _tokenService.DeleteAndRevokeForCurrentUser();
            return null;
        }
    }
}
