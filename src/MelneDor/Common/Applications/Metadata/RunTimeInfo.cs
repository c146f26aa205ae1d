/*
 * Process-wide store of run-time facts for logging and diagnostics. It holds an execution id,
 * startup and login timestamps, version and OS strings, entry points and a snapshot of hardware
 * and OS properties read through WMI. AppStartTime can be set only once under a lock, and setting
 * StartUpEntryPoint records when it was set. Changing EngageLogEntryPointStart to StartMeeting
 * publishes a MeetingStartedEvent. GatherSystemPropertiesAsync queries five WMI classes in
 * parallel and replaces SystemProperties with one read-only dictionary; the string helpers format
 * that dictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using CommonServiceLocator;
using DataModelsShared;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Wrappers;
using Windows.Graphics;
using static MelneDor.Common.Applications.Metadata.RunTimeInfo;

namespace MelneDor.Common.Applications.Metadata
{
    /// <summary>
    /// Run time info is gathered with every call
    /// </summary>
    public static class RunTimeInfo
    {
        /// <summary>
        /// Every execution will have a new guid.
        /// </summary>
        public static Guid ExecutionGuid { get; } = Guid.NewGuid();
        /// <summary>
        /// Written only through AppStartTime, which allows a single non-null assignment.
        /// </summary>
        private static DateTime? _AppStartTime = null;

        private static StartUpEntryPoint _startUpEntryPoint;

        /// <summary>
        /// Set to DateTime.Now on every StartUpEntryPoint assignment, even of the same value; null
        /// until the first assignment.
        /// </summary>
        private static DateTime? _startUpEntryTimeStamp;
        /// <summary>
        /// Starts as Unknown; the setter ignores assignments of the current value.
        /// </summary>
        private static EngageLogEntryPoint _engageLogEntryPoint = EngageLogEntryPoint.Unknown;

        /// <summary>
        /// First logging that goes out of app start
        /// </summary>
        public static DateTime? AppStartTime
        {
            get
            {
                return _AppStartTime;
            }
            set
            {
                // Check and write happen under one lock, so of two racing setters one succeeds and
                // the other throws.
                lock (_LockObj)
                {
                    // Assigning null while unset leaves HasValue false, so a later non-null
                    // assignment still succeeds.
                    if (_AppStartTime.HasValue)
                    {
                        throw new InvalidOperationException("AppStartTime can only be set once.");
                    }

                    _AppStartTime = value;
                }
            }
        }

        /// <summary>
        /// By the time login form is loaded parse the version
        /// </summary>
        public static Version VersionInfo { get; set; }

        /// <summary>
        /// Throws NullReferenceException if VersionInfo has not been set; the ! only suppresses the
        /// nullable warning.
        /// </summary>
        public static string Version => VersionInfo!.ToString();
        public static string FormattedVersion => $"{VersionInfo.Major}.{VersionInfo.Minor}.{VersionInfo.Build}";

        /// <summary>
        /// By the time login form is loaded parse the OS info
        /// </summary>
        public static string OSFullName { get; set; }

        /// <summary>
        /// Login can be vault or source only
        /// </summary>
        public static DateTime? LoginCompleteDateTime { get; set; }

        /// <summary>
        /// Is logged after updater logic is complete
        /// </summary>
        public static DateTime? UpdateComplete { get; set; }

        /// <summary>
        /// When the application has confirmed WebView2 runtime components are available.
        /// </summary>
        public static DateTime? Webview2CheckComplete { get; set; }

        /// <summary>
        /// When the application has tried to install WebView2 runtime components.
        /// </summary>
        public static DateTime? Webview2InstallComplete { get; set; }



        public static StartUpEntryPoint StartUpEntryPoint
        {
            get { return _startUpEntryPoint; }
            set
            {
                _startUpEntryPoint = value;
                // Local time, not UTC.
                _startUpEntryTimeStamp = DateTime.Now;
            }
        }
        public static DateTime? StartUpEntryPointTimeStamp
        {
            get { return _startUpEntryTimeStamp; }
        }
        public static EngageLogEntryPoint EngageLogEntryPointStart
        {
            get
            {
                return _engageLogEntryPoint;
            }
            set
            {
                // Only an actual change publishes, so setting StartMeeting twice in a row
                // publishes once.
                if (_engageLogEntryPoint != value)
                {
                    _engageLogEntryPoint = value;
                    if (value == EngageLogEntryPoint.StartMeeting)
                    {
                        // Resolved through the service locator at the moment of the change; the
                        // null-conditionals skip publishing if either lookup returns null.
                        ServiceLocator.Current.GetInstance<Prism.Events.IEventAggregator>()?.GetEvent<MeetingStartedEvent>()?.Publish();
                    }
                }
            }
        }
        /// <summary>
        /// Shared by the AppStartTime setter and HasAppStartTimeBeenLogged.
        /// </summary>
        private static object _LockObj = new object();
        private static bool _HasAppStartTimeBeenLogged = false;
        public static bool HasAppStartTimeBeenLogged
        {
            get
            {
                lock (_LockObj)
                {
                    return _HasAppStartTimeBeenLogged;
                }
            }
            set
            {
                lock (_LockObj)
                {
                    _HasAppStartTimeBeenLogged = value;
                }
            }
        }

        public static int LastDataUpsertRecordCount { get; set; }

        #region WMI ManagementObject properties
        #region public methods
        /// <summary>
        /// Sorts keys by enum value and writes each as key:value followed by a comma, e.g.
        /// Win32_Processor:CPU_Name:X,CPU_NumberOfCores:8; the final Trim removes the trailing
        /// comma.
        /// </summary>
        public static string GetSystemPropertiesCsv()
        {
            StringBuilder sb = new StringBuilder();

            foreach (Win32ManagementObjectKey prop in SystemProperties.Keys.OrderBy(x => x))
            {
                sb.Append($"{prop}:{SystemProperties[prop]},");
            }

            return sb.ToString().Trim(',');
        }
        public static string? GetSystemProperties(Win32ManagementObjectKey managementObjectKey)
        {
            // Null for a key that has not been gathered.
            return SystemProperties.ContainsKey(managementObjectKey)
                ? SystemProperties[managementObjectKey]
                : null;
        }
        public static string GetSystemInfoString()
        {
            // Empty until GatherSystemPropertiesAsync has stored results.
            if (SystemProperties.Count == 0)
            {
                return string.Empty;
            }

            // Five segments in fixed order, each written as the class name without the Win32_
            // prefix, a dash and the value, e.g. Processor-CPU_Name:X,CPU_NumberOfCores:8.
            return
                $"{RemoveWin32(Win32ManagementObjectKey.Win32_ComputerSystem)}-{GetSystemProperties(Win32ManagementObjectKey.Win32_ComputerSystem)}," +
                $"{RemoveWin32(Win32ManagementObjectKey.Win32_PhysicalMemory)}-{GetSystemProperties(Win32ManagementObjectKey.Win32_PhysicalMemory)}," +
                $"{RemoveWin32(Win32ManagementObjectKey.Win32_Processor)}-{GetSystemProperties(Win32ManagementObjectKey.Win32_Processor)}," +
                $"{RemoveWin32(Win32ManagementObjectKey.Win32_VideoController)}-{GetSystemProperties(Win32ManagementObjectKey.Win32_VideoController)}," +
                $"{RemoveWin32(Win32ManagementObjectKey.Win32_OperatingSystem)}-{GetSystemProperties(Win32ManagementObjectKey.Win32_OperatingSystem)}";
        }

        private static string RemoveWin32(Win32ManagementObjectKey objectKey)
        {
            return objectKey.ToString().Replace("Win32_", string.Empty);
        }

        public static async Task GatherSystemPropertiesAsync(ILogWrapper? logger)
        {
            try
            {
                // Returns early once a snapshot exists, so a successful gathering is not repeated.
                if (SystemProperties.Count > 0)
                {
                    return;
                }

                Dictionary<Win32ManagementObjectKey, string> systemInfo = new Dictionary<Win32ManagementObjectKey, string>();

                // Create a list to hold all the tasks
                var tasks = new List<Task<Tuple<Win32ManagementObjectKey, string>>>();

                // Add each task to the list
                tasks.Add(Task.Run(() => GetValues("PC", Win32ManagementObjectKey.Win32_ComputerSystem, "Manufacturer", "Model")));
                tasks.Add(Task.Run(() => GetValues("Mem", Win32ManagementObjectKey.Win32_PhysicalMemory, "Capacity")));
                tasks.Add(Task.Run(() => GetValues("CPU", Win32ManagementObjectKey.Win32_Processor, "Name", "NumberOfCores")));
                tasks.Add(Task.Run(() => GetValues("Vid", Win32ManagementObjectKey.Win32_VideoController, "AdapterRAM", "CurrentHorizontalResolution", "CurrentVerticalResolution", "Description")));
                tasks.Add(Task.Run(() => GetValues("OS", Win32ManagementObjectKey.Win32_OperatingSystem, "Name", "Version")));

                // Wait for all tasks to complete
                await Task.WhenAll(tasks);

                // WhenAll has completed, so Result does not block; GetValues catches its own
                // errors, so each task yields a value.
                foreach (Task<Tuple<Win32ManagementObjectKey, string>> task in tasks)
                {
                    var result = task.Result;
                    // Indexer assignment overwrites a repeated key instead of throwing; the five
                    // keys queried here all differ.
                    systemInfo[result.Item1] = result.Item2;
                }

                //done
                SystemProperties = new ReadOnlyDictionary<Win32ManagementObjectKey, string>(systemInfo);
            }
            catch (Exception ex)
            {
                // On failure SystemProperties keeps its empty value, so a later call queries
                // again.
                logger?.Error(ex);
            }
        }
        #endregion public methods

        #region private methods

        /// <summary>
        /// Builds one string per WMI class. For every returned instance, each requested property,
        /// matched case-insensitively, is appended as categoryCode_Name, with an instance number
        /// from the second instance on. With two video controllers this gives
        /// Vid_Description:A,...,Vid_Description2:B.
        /// </summary>
        private static Tuple<Win32ManagementObjectKey, string> GetValues(string categoryCode, Win32ManagementObjectKey managementObjectKey, params string[] propertyNames)
        {
            String outValue = String.Empty;
            try
            {
                // With no property names the result stays empty and WMI is not queried.
                if (propertyNames != null && propertyNames.Length != 0)
                {
                    List<string> propertyNamesLower = new List<string>();

                    foreach (var part in propertyNames)
                    {
                        if (part != null)
                        {
                            // Lower-cased so that the comparison with the WMI property names
                            // ignores case.
                            propertyNamesLower.Add(part.Trim().ToLower());
                        }
                    }

                    // Selects all properties of every instance of the class named by the enum
                    // value, so each enum name must be a valid WMI class name.
                    using (var searcher = new ManagementObjectSearcher($"SELECT * FROM {managementObjectKey.ToString()}"))
                    {
                        int index = 0;
                        foreach (ManagementBaseObject data in searcher.Get())
                        {
                            //video could be multiple, some are from virtual displays
                            index++;
                            foreach (PropertyData info in data.Properties)
                            {
                                if (propertyNamesLower.Contains(info.Name.ToLower()))
                                {
                                    // A null property value prints as nothing, e.g. Mem_Capacity:,
                                    // before the comma.
                                    outValue += $"{categoryCode}_{info.Name}{(index == 1 ? String.Empty : index.ToString())}:{info.Value},";
                                }
                            }
                        }
                    }

                    outValue = outValue.Trim(',');
                }
            }
            catch
            {
                // Any error discards partial output for this class and gives one message instead,
                // e.g. Win32_Processor lookup failed.
                outValue = $"{managementObjectKey.ToString()} lookup failed.";
            }

            return new Tuple<Win32ManagementObjectKey, string>(managementObjectKey, outValue);
        }

        #endregion private methods
        #endregion WMI ManagementObject properties

        #region WMI properties

        /// <summary>
        /// Starts as an empty read-only dictionary, never null; it is replaced whole rather than
        /// changed, so readers see either the empty or the complete snapshot.
        /// </summary>
        public static ReadOnlyDictionary<Win32ManagementObjectKey, string> SystemProperties { get; private set; } = new ReadOnlyDictionary<Win32ManagementObjectKey, string>(new Dictionary<Win32ManagementObjectKey, string>());

        #endregion WMI properties
    }
}
