/*
 * Provides a device id; GetDeviceId can force a new one.
 */
namespace MelneDor.Common.Applications.Interfaces;

public interface IClmDeviceIdProvider
{
    string DeviceId { get; }
    string GetDeviceId(bool forceNewDeviceId = false);
}
