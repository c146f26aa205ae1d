/*
 * Supplies a device identifier that is generated once as a GUID, saved to the application
 * settings, and then cached in memory. Passing forceNewDeviceId replaces the stored value with a
 * fresh GUID and persists it.
 */
using CommonServiceLocator;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.Common.Applications.Interfaces;

namespace Tortenex.CrmDesktop.Services.Core;

public class ClmDeviceIdProvider : IClmDeviceIdProvider
{
    /// <summary>
    /// The lock is static, so generation is serialized across all instances, while each instance
    /// keeps its own cached copy in _deviceId.
    /// </summary>
    private static readonly object _deviceIdLock = new object();
    private readonly IAppSettingsService _appSettings;
    private string _deviceId = string.Empty;

    public ClmDeviceIdProvider()
    {
        _appSettings = ServiceLocator.Current.GetInstance<IAppSettingsService>();
    }

    public string DeviceId => GetDeviceId();

    public string GetDeviceId(bool forceNewDeviceId = false)
    {
        lock (_deviceIdLock)
        {
            if (forceNewDeviceId || string.IsNullOrWhiteSpace(_deviceId))
            {
                if (forceNewDeviceId || string.IsNullOrWhiteSpace(_appSettings.AppSettingsProvider.ClmDeviceId))
                {
                    _appSettings.AppSettingsProvider.ClmDeviceId = System.Guid.NewGuid().ToString();
                    // Blocks under the lock until the settings save completes, so the new ID is
                    // persisted before any caller receives it.
                    Task.Run(() => _appSettings.SaveSettingsAsync()).GetAwaiter().GetResult();
                }

                _deviceId = _appSettings.AppSettingsProvider.ClmDeviceId;
            }

            return _deviceId;
        }
    }
}
