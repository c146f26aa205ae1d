/*
 * Logs changes in network connectivity to the activity log. Each call to LogNetworkAvailability
 * samples the current connection, logs a message only when the connection differs from the sample
 * kept in a static property, and also logs how many seconds the previous state lasted. It then
 * stores the new sample as the previous one. Repeated calls with no change log nothing, so the log
 * records only transitions and their durations.
 */
namespace SeltaVo.Service.Log
{


    using System;
    using System.Globalization;
    using MelneDor.Common.Wrappers;
    using SeltaVo.Service.Log;

    public class NetworkLog
    {
        public const string APPLICATION = "Application";
        public const string APP_METRICS = "AppMetrics";
        public const string WLAN_PROFILE = "WiFi";
        public const string WWAN_PROFILE = "WWAN";
        public const string ETHERNET_PROFILE = "Ethernet";
        public const string APP_IS_REACHABLE_LOG_MSG_FORMAT = "Application is internet reachable via {0}";
        public const string APP_ISNOT_REACHABLE_LOG_MSG = "Application is not internet reachable";
        public const string APP_TIME_WITH_WLAN_MSG_FORMAT = "{0:0.000} seconds with WiFi";
        public const string APP_TIME_WITH_WWAN_MSG_FORMAT = "{0:0.000} seconds with WWAN";
        public const string APP_TIME_WITH_ETHERNET_MSG_FORMAT = "{0:0.000} seconds with Ethernet";
        public const string APP_TIME_WITH_NO_CONNECTION_MSG_FORMAT = "{0:0.000} seconds not internet reachable";

        /// <summary>
        /// Static state shared by every caller. It is null until the first call to
        /// LogNetworkAvailability and replaced at the end of each call.
        /// </summary>
        public static NetworkStatus PreviousNetworkStatus { get; private set; }

        /// <summary>
        /// Samples connectivity through the INetworkWrapper from the service locator. At most one
        /// connection flag is set, and none is set when the network is unavailable.
        /// </summary>
        public static NetworkStatus GetNetworkStatus()
        {
            var networkStatus = new NetworkStatus();

            var networkWrapper = CommonServiceLocator.ServiceLocator.Current.GetInstance<INetworkWrapper>();
            var isNetworkAvailable = networkWrapper.IsNetworkAvailable();

            if (isNetworkAvailable)
            {
                networkStatus.HasInternetAccess = true;

                var networkProfile = networkWrapper.GetCurrentNetworkInterfaceType();

                // Ethernet variants, 802.11 wireless and the wide-area types each set their own
                // flag.
                switch (networkProfile)
                {
                    case System.Net.NetworkInformation.NetworkInterfaceType.Ethernet:
                    case System.Net.NetworkInformation.NetworkInterfaceType.FastEthernetT:
                    case System.Net.NetworkInformation.NetworkInterfaceType.FastEthernetFx:
                    case System.Net.NetworkInformation.NetworkInterfaceType.GigabitEthernet:
                        {
                            networkStatus.IsEthernetConnection = true;
                            break;
                        }
                    case System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211:
                        {
                            networkStatus.IsWLANConnection = true;
                            break;
                        }
                    case System.Net.NetworkInformation.NetworkInterfaceType.Wman:
                    case System.Net.NetworkInformation.NetworkInterfaceType.Wwanpp:
                    case System.Net.NetworkInformation.NetworkInterfaceType.Wwanpp2:
                        {
                            networkStatus.IsWWANConnection = true;
                            break;
                        }
                    // Any other interface type is counted as Ethernet, so an available network
                    // always sets exactly one flag.
                    default:
                        {

                            networkStatus.IsEthernetConnection = true;
                            break;
                        }
                }
            }
            else
            {
                networkStatus.HasInternetAccess = false;
            }
            return networkStatus;
        }

        /// <summary>
        /// Logs on the first sample, when no previous one exists, and afterwards only when one of
        /// the four flags changed. The timestamp is not compared.
        /// </summary>
        private static bool CanLogNetworkStatus(NetworkStatus networkStatus)
        {
            if (networkStatus == null)
            {
                return false;
            }

            if (PreviousNetworkStatus == null)
            {
                return true;
            }

            // A field-by-field comparison, because NetworkStatus does not override equality.
            if (PreviousNetworkStatus.HasInternetAccess == networkStatus.HasInternetAccess &&
                PreviousNetworkStatus.IsWLANConnection == networkStatus.IsWLANConnection &&
                PreviousNetworkStatus.IsWWANConnection == networkStatus.IsWWANConnection &&
                PreviousNetworkStatus.IsEthernetConnection == networkStatus.IsEthernetConnection)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The same comparison as CanLogNetworkStatus, except that the first sample returns false,
        /// because there is no earlier state to time.
        /// </summary>
        private static bool CanLogElapsedTimeInPreviousStatus(NetworkStatus networkStatus)
        {
            if (networkStatus == null || PreviousNetworkStatus == null)
            {
                return false;
            }

            if (PreviousNetworkStatus.HasInternetAccess == networkStatus.HasInternetAccess &&
                PreviousNetworkStatus.IsWLANConnection == networkStatus.IsWLANConnection &&
                PreviousNetworkStatus.IsWWANConnection == networkStatus.IsWWANConnection &&
                PreviousNetworkStatus.IsEthernetConnection == networkStatus.IsEthernetConnection)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Wireless takes precedence over wide-area, which takes precedence over Ethernet. Because
        /// only one flag is set, the last branch covers the Ethernet sample.
        /// </summary>
        private static string GetNetworkStatusLogMessage(NetworkStatus networkStatus)
        {
            string logMessage = string.Empty;

            if (networkStatus.HasInternetAccess)
            {
                if (networkStatus.IsWLANConnection)
                {
                    logMessage = string.Format(APP_IS_REACHABLE_LOG_MSG_FORMAT, WLAN_PROFILE);
                }
                else if (networkStatus.IsWWANConnection)
                {
                    logMessage = string.Format(APP_IS_REACHABLE_LOG_MSG_FORMAT, WWAN_PROFILE);
                }
                else
                {
                    logMessage = string.Format(APP_IS_REACHABLE_LOG_MSG_FORMAT, ETHERNET_PROFILE);
                }
            }
            else
            {
                logMessage = APP_ISNOT_REACHABLE_LOG_MSG;
            }

            return logMessage;
        }

        /// <summary>
        /// Precondition: PreviousNetworkStatus is non-null, which CanLogElapsedTimeInPreviousStatus
        /// guarantees before this is called.
        /// </summary>
        private static string GetElapsedTimeInPreviousStatusLogMessage(NetworkStatus networkStatus)
        {
            // Both timestamps come from DateTime.Now. For example, WiFi sampled at 10:00:00.000
            // and no connection at 10:00:12.500 give 12.5 seconds, logged as "12.500 seconds with
            // WiFi".
            double elapsedTime = (networkStatus.StatusDateTime - PreviousNetworkStatus.StatusDateTime).TotalSeconds;
            string logMessage = string.Empty;

            if (PreviousNetworkStatus.HasInternetAccess)
            {
                if (PreviousNetworkStatus.IsWLANConnection)
                {
                    // The invariant culture keeps the decimal point as a dot whatever the device
                    // locale is.
                    logMessage = string.Format(CultureInfo.InvariantCulture, APP_TIME_WITH_WLAN_MSG_FORMAT, elapsedTime);
                }
                else if (PreviousNetworkStatus.IsWWANConnection)
                {
                    logMessage = string.Format(CultureInfo.InvariantCulture, APP_TIME_WITH_WWAN_MSG_FORMAT, elapsedTime);
                }
                else
                {
                    logMessage = string.Format(CultureInfo.InvariantCulture, APP_TIME_WITH_ETHERNET_MSG_FORMAT, elapsedTime);
                }
            }
            else
            {
                logMessage = string.Format(CultureInfo.InvariantCulture, APP_TIME_WITH_NO_CONNECTION_MSG_FORMAT, elapsedTime);
            }

            return logMessage;
        }

        /// <summary>
        /// Takes one sample, logs the new state and then the duration of the old one, both only on
        /// change, and finally stores the sample. With no change in between, a second call logs
        /// nothing.
        /// </summary>
        public static void LogNetworkAvailability()
        {
            NetworkStatus networkStatus = GetNetworkStatus();

            if (CanLogNetworkStatus(networkStatus))
            {

                string networkStatusLogMessage = GetNetworkStatusLogMessage(networkStatus);

                ActivityLog.updateActionLog(
                   APPLICATION, null,
                   networkStatusLogMessage,

                   ActivityLog.logid.noId);
            }

            // Compares against the previous sample before it is replaced below.
            if (CanLogElapsedTimeInPreviousStatus(networkStatus))
            {
                string elapsedTimeLogMessage = GetElapsedTimeInPreviousStatusLogMessage(networkStatus);

                ActivityLog.updateActionLog(
                   APP_METRICS, null,
                   elapsedTimeLogMessage,
                   ActivityLog.logid.noId);
            }

            // Stored even when nothing was logged. On an unchanged state this only moves the
            // stored timestamp forward, so the next logged duration counts from the most recent
            // sample rather than from the transition.
            PreviousNetworkStatus = networkStatus;
        }
    }

    /// <summary>
    /// A snapshot of connectivity at one moment. The flags are filled in by GetNetworkStatus.
    /// </summary>
    public class NetworkStatus
    {
        public bool HasInternetAccess { get; set; }
        public bool IsWLANConnection { get; set; }
        public bool IsWWANConnection { get; set; }
        public bool IsEthernetConnection { get; set; }
        public DateTime StatusDateTime { get; set; }

        public NetworkStatus()
        {
            // Timestamped on construction, so the time recorded is when the sample was taken.
            StatusDateTime = DateTime.Now;
        }
    }

}
