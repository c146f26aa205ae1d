/*
 * Checks connectivity through the Windows wininet InternetGetConnectedState call and picks a
 * likely physical adapter from the .NET adapter list. IsNetworkAvailable forwards to the static
 * helper, which discards the connection-description flags and returns only the boolean result.
 * GetCurrentNetworkInterfaceType reports the type of the adapter GetCurrentNetworkInterface
 * selects, which may be null.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;


namespace MelneDor.Common.Wrappers
{
    public class NetworkWrapper : INetworkWrapper
    {
        [DllImport("wininet.dll")]
        static extern bool InternetGetConnectedState(out int Description, int ReservedValue);

        public bool IsNetworkAvailable()
        {
            return InternetGetConnectedState();
        }

        //Creating a function that uses the API function...   
        public static Boolean InternetGetConnectedState()
        {
            int Desc;
            // The reserved argument of InternetGetConnectedState must be 0.
            return InternetGetConnectedState(out Desc, 0);
        }
        
        public  NetworkInterfaceType GetCurrentNetworkInterfaceType()
        {
            // Stays Unknown when no adapter passes the filter.
            NetworkInterfaceType returnValue = NetworkInterfaceType.Unknown;
            NetworkInterface networkInterface = GetCurrentNetworkInterface();
            
            if (networkInterface != null)
            {
                var ipProperties = networkInterface.GetIPProperties();
                returnValue = networkInterface.NetworkInterfaceType;
            }
            return returnValue;
        }

        public NetworkInterface GetCurrentNetworkInterface()
        {
            NetworkInterface returnValue = null;
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            // The loop never stops early, so when several adapters qualify, the last one in
            // enumeration order is returned.
            foreach (NetworkInterface adapter in networkInterfaces)
            {
                OperationalStatus operationalStatus = adapter.OperationalStatus;
                // Keeps adapters that are up and not loopback or tunnel. The Name and Description
                // tests are case-sensitive substring checks, so a description containing "virtual"
                // in lower case still passes.
                if (OperationalStatus.Up == operationalStatus
                    && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    && adapter.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                    && !adapter.Name.Contains("vEthernet")
                    && !adapter.Name.Contains("Loopback")
                    && !adapter.Description.Contains("Virtual")
                    && !adapter.Description.Contains("Hyper-v")
                    )
                {
                    returnValue = adapter;
                }
            }
            return returnValue;
        } 

    }
}
