/*
 * Points the current user's uninstall registry entry at AppUninstall.exe in the install root
 * instead of Update.exe. The install root is the parent of the folder that holds the running
 * executable, which is the versioned folder. CopyAppUninstallToRoot copies the executable from the
 * versioned folder into the root when it is missing there. UpdateUninstallString edits the
 * registry only when that root copy already exists, so the copy has to happen first for the edit
 * to take effect. Folder lookups return an empty string on failure, the copy returns false, and
 * registry errors are logged rather than thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Wrappers;

namespace MelneDor.Common.Applications.Services
{
    public class UpdateUninstallStringRegistryService : IUpdateUninstallStringRegistryService
    {
        private const string subkeyPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\VaultCRM";
        private const string updateExe = "Update.exe";
        private const string uninstallKey = "UninstallString";
        private const string quietUninstallKey = "QuietUninstallString";

        private const string newNameExe = "AppUninstall.exe";
        private readonly ILogWrapper _logger;

        public UpdateUninstallStringRegistryService(ILogWrapper logger)
        {
            _logger = logger;
        }

        public void UpdateUninstallString()
        {
            try
            {
                var root = GetInstalledRootFolder();
                // Leaves the registry alone until the replacement executable is in the root, so
                // the uninstall commands never name a file that is not there.
                if (!File.Exists(Path.Combine(root, newNameExe)))
                {
                    return;
                }
                // Opens the key under HKEY_CURRENT_USER with write access; a missing key returns
                // null, and the method then has nothing to change.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subkeyPath, writable: true))
                {
                    if (key == null)
                        return;

                    string value = key.GetValue(uninstallKey) as string ?? string.Empty;
                    // Values that no longer contain Update.exe are left untouched, so running this
                    // a second time changes nothing.
                    if (!string.IsNullOrWhiteSpace(value) && value.IndexOf(updateExe, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        var newValue = ReplaceWithCaseInsensitive(value, updateExe, newNameExe);
                        key.SetValue(uninstallKey, newValue, RegistryValueKind.String);
                    }

                    value = key.GetValue(quietUninstallKey) as string ?? string.Empty;
                    if (!string.IsNullOrWhiteSpace(value) && value.IndexOf(updateExe, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        var newValue = ReplaceWithCaseInsensitive(value, updateExe, newNameExe);
                        key.SetValue(quietUninstallKey, newValue, RegistryValueKind.String);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger?.Error("Error reading/writing UninstallString registry: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when a copy was made; an existing destination, a missing source or a
        /// failed copy all return false.
        /// </summary>
        public bool CopyAppUninstallToRoot()
        {
            var root = GetInstalledRootFolder();
            var destFile = Path.Combine(root, newNameExe);
            if (File.Exists(destFile))
            {
                // If already exists in root, nothing to copy.
                return false;
            }

            var versionFolder = GetVersionedFolder();
            var srcFile = Path.Combine(versionFolder, newNameExe);
            if (!File.Exists(srcFile))
            {
                // Source not present in version folder.
                return false;
            }

            try
            {
                File.Copy(srcFile, destFile, true);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public string GetVersionedFolder()
        {
            try
            {
                var exePath = Process.GetCurrentProcess().MainModule.FileName;
                return Path.GetDirectoryName(exePath);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Any failure, such as an empty versioned folder or a folder with no parent, returns an
        /// empty string instead of throwing.
        /// </summary>
        public string GetInstalledRootFolder()
        {
            try
            {
                var versionFolder = GetVersionedFolder();
                var parent = Directory.GetParent(versionFolder);
                return parent.FullName;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Replaces only the first match, ignoring case. For example, "C:\App\UPDATE.EXE --x" finds
        /// "Update.exe" at index 7 and becomes "C:\App\AppUninstall.exe --x".
        /// </summary>
        private string ReplaceWithCaseInsensitive(string input, string search, string replacement)
        {
            int idx = input.IndexOf(search, 0, StringComparison.OrdinalIgnoreCase);
            if (idx >= 0)
            {
                input = input.Substring(0, idx) + replacement + input.Substring(idx + search.Length);
            }

            return input;
        }
    }
}
