/*
 * Registers the running executable with Windows as the handler for two URL protocol names, by
 * writing per-user registry keys under Software\Classes plus browser ProtocolExecute and
 * ElevationPolicy entries, and removes those same keys again on request. UpdateProtocolRegistry
 * builds the icon and command strings from the current process path and hands them to
 * AddProtocolRegistryEntries. That method first deletes any old protocol trees, then writes each
 * name's keys, then the elevation entry. The same instance also reads a first-run meeting id from
 * the vault protocol key. It also reads two settings from the base path, and caches each setting
 * after its first read.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Versioning;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Wrappers;
using Microsoft.Win32;

namespace MelneDor.Common.Applications.Services
{
    /// <summary>A service for handling operations that need to be done for the registry that are protocol related.</summary>
    public class ProtocolRegistryService : IProtocolRegistryService
    {
        /// <summary>
        /// Base key for the per-user settings read by IsTestingModeEnabled and
        /// GetDefaultAuthorizationDomain; the two value names are looked up under it.
        /// </summary>
        private const string TORTENEX_REGISTRY_BASE_PATH = @"Software\Tortenex\VaultCRM";
        private const string TESTING_MODE_VALUE_NAME = "TestingMode";
        private const string DEFAULT_AUTH_DOMAIN_VALUE_NAME = "DefaultAuthorizationDomain";

        private readonly ILogWrapper _logger;
        private readonly Assembly _assemblyWrapper;
        private readonly string _protocolVaultName;
        private readonly string _protocolLegacyName;
        /// <summary>
        /// Vault name first, then legacy name; every add and clean loop walks both in this order,
        /// so both protocols get the same handler and are removed together.
        /// </summary>
        private readonly ReadOnlyCollection<string> _protocolNames;
        private readonly string _uniqueElevationPolicyKey;
        /// <summary>
        /// Null means the registry has not been read yet; once set, by success or by failure, this
        /// instance never reads the registry for it again.
        /// </summary>
        private bool? _isTestingModeEnabled;
        /// <summary>
        /// Null means not read yet; an empty string is cached for a missing key, a non-string value
        /// or an error, so those cases are not retried either.
        /// </summary>
        private string _defaultAuthorizationDomain;

        /// <summary>Initializes a new instance of the <see cref="ProtocolRegistryService" /> class.</summary>
        /// <param name="logger">An instance of the logger wrapper to handle the logging of this service</param>
        /// <param name="assemblyWrapper">An instance of the one of the Engage modules derived from the Assembly class. This should be
        /// any assembly from Engage based on how it is currently set up. This is needed to retrieve the executable for Engage.</param>
        /// <param name="uniqueKey">The unique key for the machine to use for the elevation policy</param>
        /// <param name="protocolVaultName">The name of the protocol</param>
        /// <param name="protocolLegacyName">The alternate name of the protocol to use</param>
        public ProtocolRegistryService(ILogWrapper logger, Assembly assemblyWrapper, string uniqueKey,
            string protocolVaultName, string protocolLegacyName)
        {
            _logger = logger.ThrowIfNull();
            _assemblyWrapper = assemblyWrapper.ThrowIfNull();
            _uniqueElevationPolicyKey = uniqueKey;
            _protocolVaultName = protocolVaultName;
            _protocolLegacyName = protocolLegacyName;
            _protocolNames = new ReadOnlyCollection<string>(new[]
            {
                _protocolVaultName, _protocolLegacyName
            });
        }

        /// <summary>Updates the protocol registry.</summary>
        public void UpdateProtocolRegistry()
        {
            // Uses the main module of the running process, so the registration always points at
            // wherever the executable is currently running from.
            var appPath = Process.GetCurrentProcess().MainModule.FileName;

            // Quotes keep paths with spaces intact, and ",0" selects the first icon in the
            // executable, e.g. "C:\App\app.exe",0.
            string defaultIconPath = "\"" + appPath + "\",0";
            // The shell replaces %1 with the full activated URL, so the application receives the
            // URL as its command-line argument.
            string engageCommand = "\"" + appPath + "\" %1";

            _logger.Info("melneDorExePath: " + appPath);
            _logger.Info("Protocol Registry is being updated.");

            // The success flag is not checked here; any failure is only visible in the log.
            AddProtocolRegistryEntries(defaultIconPath, engageCommand);

            _logger.Info("Protocol Registry has been updated.");
        }

        /// <summary>The add keys to registry.</summary>
        /// <param name="defaultIconPath">The executable path.</param>
        /// <param name="engageCommand">The command to to be executed to open up Engage. This will include any arguments for the start
        ///     of the application.</param>
        private bool AddProtocolRegistryEntries(string defaultIconPath, string engageCommand)
        {
            _logger.Info("Adding keys to registry for protocol activation.");

            // Whole subtrees are deleted first so values left by an earlier registration cannot
            // survive alongside the new ones.
            CleanOldProtocolRegistryEntries();

            foreach (string protocolName in _protocolNames)
            {
                // Its result is ignored, so a failed ProtocolExecute write does not stop the class
                // keys from being written.
                AddProtocolExecuteEntries(protocolName);

                string protocolRegistryKeyPath = string.Format(@"HKEY_CURRENT_USER\Software\Classes\{0}\",
                    protocolName);
                string protocolDefaultIconRegistryKeyPath =
                    string.Format(@"HKEY_CURRENT_USER\Software\Classes\{0}\DefaultIcon", protocolName);
                string protocolCommandRegistryKeyPath =
                    string.Format(@"HKEY_CURRENT_USER\Software\Classes\{0}\shell\open\command", protocolName);

                try
                {
                    // An empty value name sets the key's default value; the "URL:" description
                    // together with the empty "URL Protocol" value is what marks the key as a URL
                    // protocol handler.
                    Registry.SetValue(protocolRegistryKeyPath, "", "URL:" + protocolName);
                    Registry.SetValue(protocolRegistryKeyPath, "URL Protocol", string.Empty);
                    Registry.SetValue(protocolDefaultIconRegistryKeyPath, "", defaultIconPath);
                    Registry.SetValue(protocolCommandRegistryKeyPath, "", engageCommand);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    // Stops at the first failing name, so later names and the elevation policy
                    // entries are not written.
                    return false;
                }
            }

            // Reached only when the keys for every protocol name were written without an
            // exception.
            AddElevationPolicyEntries();

            return true;
        }

        public void CleanProtocolRegistryEntry()
        {
            // Each cleanup step catches and logs its own exceptions, so a failure in one still
            // lets the following steps run.
            CleanProtocolCommandRegistryEntries();
            CleanProtocolExecuteEntries();
            CleanElevationKeyEntry();
        }

        /// <summary>Gets the first run meeting id.</summary>
        /// <returns>The <see cref="string"/>.</returns>
        public string GetFirstRunMeetingId()
        {
            try
            {
                // Only the vault protocol key is consulted; a value stored under the legacy name
                // is not read.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + _protocolVaultName + @"\"))
                {
                    if (key == null)
                    {
                        return string.Empty;
                    }

                    var firstRunMeetingId = key.GetValue("FirstRunMeetingId");
                    if (firstRunMeetingId == null)
                    {
                        return string.Empty;
                    }

                    var meetingIdAsString = firstRunMeetingId.ToString();
                    // A stored "0" is treated the same as a missing value, so callers only ever
                    // see a real id or an empty string.
                    if (meetingIdAsString == "0")
                    {
                        return string.Empty;
                    }

                    return meetingIdAsString;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return string.Empty;
            }
        }

        private bool AddProtocolExecuteEntries(string protocolName)
        {
            string protocolExecuteRegistryKeyPath = string.Format(@"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\ProtocolExecute\{0}\", protocolName);

            try
            {
                _logger.Info("Adding keys to registry for protocol activation.");
                // Stored as a DWORD of 0 for each protocol name.
                Registry.SetValue(protocolExecuteRegistryKeyPath, "WarnOnOpen", 0, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return false;
            }

            return true;
        }

        /// <summary>Add elevation policy registry entries.</summary>
        private bool AddElevationPolicyEntries()
        {
            // The subkey is named by the unique key passed to the constructor, which
            // CleanElevationKeyEntry deletes by the same name.
            string elevationRegistryKeyPath = string.Format(@"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Low Rights\ElevationPolicy\{0}",
                                                                   _uniqueElevationPolicyKey);

            try
            {
                _logger.Info("Adding keys to registry for protocol activation.");
                // AppName holds the entry assembly's file, while AppPath holds the application's
                // base directory.
                var entryPath = Assembly.GetEntryAssembly().Location;
                Registry.SetValue(elevationRegistryKeyPath, "AppName", entryPath);
                Registry.SetValue(elevationRegistryKeyPath, "AppPath", AppDomain.CurrentDomain.BaseDirectory);
                Registry.SetValue(elevationRegistryKeyPath, "Policy", 3, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return false;
            }

            return true;
        }

        /// <summary>Cleans any old registry entries.</summary>
        private void CleanOldProtocolRegistryEntries()
        {
            try
            {
                // Opened writable because subkeys are deleted; if the key does not exist there is
                // nothing to clean.
                var regKey = Registry.CurrentUser.OpenSubKey(@"Software\Classes", true);
                if (regKey == null)
                {
                    return;
                }

                foreach (string protocolName in _protocolNames)
                {
                    // Passing false for throwOnMissingSubKey makes an absent protocol name a no-op
                    // instead of an exception.
                    regKey.DeleteSubKeyTree(protocolName, throwOnMissingSubKey: false);
                }

                regKey.Close();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void CleanProtocolExecuteEntries()
        {
            try
            {
                var regKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\ProtocolExecute", true);

                foreach (string protocolName in _protocolNames)
                {
                    regKey.DeleteSubKeyTree(protocolName, throwOnMissingSubKey: false);
                }

                regKey.Close();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void CleanProtocolCommandRegistryEntries()
        {
            try
            {
                var regKey = Registry.CurrentUser.OpenSubKey(@"Software\Classes", true);

                foreach (string protocolName in _protocolNames)
                {
                    regKey.DeleteSubKeyTree(protocolName, throwOnMissingSubKey: false);
                }

                regKey.Close();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void CleanElevationKeyEntry()
        {
            try
            {
                var regKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\Low Rights\ElevationPolicy", true);
                // The false argument likewise ignores a missing elevation subkey.
                regKey.DeleteSubKeyTree(_uniqueElevationPolicyKey, false);
                regKey.Close();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        public bool IsTestingModeEnabled()
        {
            if (_isTestingModeEnabled.HasValue)
            {
                return _isTestingModeEnabled.Value;
            }

            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(TORTENEX_REGISTRY_BASE_PATH))
                {
                    if (key == null)
                    {
                        _isTestingModeEnabled = false;
                        return false;
                    }

                    object value = key.GetValue(TESTING_MODE_VALUE_NAME);
                    
                    // A DWORD value arrives as an int, and only exactly 1 enables testing mode; a
                    // string is parsed case-insensitively, so "TRUE" or "1" enable it while "0" or
                    // "yes" do not.
                    if (value is int intValue)
                    {
                        _isTestingModeEnabled = intValue == 1;
                    }
                    else if (value is string stringValue)
                    {
                        // Value could be "1", "true", etc.
                        _isTestingModeEnabled = bool.TryParse(stringValue, out bool boolValue) && boolValue || stringValue == "1";
                    }
                    else
                    {
                        _isTestingModeEnabled = false;
                    }
                }
            }
            catch (Exception)
            {
                // A read error is cached as false, so the registry is not retried for this
                // instance.
                _isTestingModeEnabled = false;
            }

            return _isTestingModeEnabled.Value;
        }

        public string GetDefaultAuthorizationDomain()
        {
            if (_defaultAuthorizationDomain != null)
            {
                return _defaultAuthorizationDomain;
            }

            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(TORTENEX_REGISTRY_BASE_PATH))
                {
                    if (key == null)
                    {
                        _defaultAuthorizationDomain = string.Empty;
                        return string.Empty;
                    }

                    // Only a string value is accepted; a DWORD or any other type yields an empty
                    // domain.
                    if (key.GetValue(DEFAULT_AUTH_DOMAIN_VALUE_NAME) is string stringValue)
                    {
                        _defaultAuthorizationDomain = stringValue;
                    }
                    else
                    {
                        _defaultAuthorizationDomain = string.Empty;
                    }
                }
            }
            catch (Exception)
            {
                _defaultAuthorizationDomain = string.Empty;
            }

            return _defaultAuthorizationDomain;
        }
    }
}
