/*
 * Wraps queries for network availability and for the current NetworkInterface and its type.
 */
using System.Net.NetworkInformation;

namespace MelneDor.Common.Wrappers;

public interface INetworkWrapper
{
    bool IsNetworkAvailable();
    NetworkInterfaceType GetCurrentNetworkInterfaceType();
    NetworkInterface GetCurrentNetworkInterface();
}
