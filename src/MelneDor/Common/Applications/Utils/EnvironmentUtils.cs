/*
 * Creates and deletes a .lnk shortcut to the application executable in a chosen special folder
 * through the shell COM interfaces. It also takes the last path segment of an endpoint URL. Create
 * and delete build the file path the same way, so they address the same shortcut. Failures are
 * logged and reported as false or an empty string rather than thrown.
 */
using System;
using System.IO;
using System.Reflection;
using Tortenex.CrmDesktop.Common.Features;
using System.Runtime.InteropServices.ComTypes;
using NLog;

namespace MelneDor.Common.Applications.Utils
{
    public static class EnvironmentUtils
    {
        public static string GetShortcutPath(Environment.SpecialFolder specialFolder)
        {
            // The file name comes from Universal.AppTitle, so if the title changes, DeleteShortcut
            // can no longer find shortcuts made earlier.
            return Environment.GetFolderPath(specialFolder) + "\\" + Universal.AppTitle + ".lnk";
        }

        public static bool CreateShortcut(Environment.SpecialFolder specialFolder)
        {
            bool pinSuccess = false;
            try
            {
                IShellLink link = (IShellLink)new ShellLink();
                link.SetDescription(Universal.AppTitle);
                // The entry assembly may be a .dll, so its path is changed to the .exe of the same
                // name.
                FileInfo thisExeFileInfo = new FileInfo(Assembly.GetEntryAssembly().Location.Replace(".dll", ".exe").Replace(".DLL", ".exe"));

                // The target is that exe in the parent of the entry assembly's folder, while the
                // icon uses the original folder. For example, X\bin\App.dll gives target X\App.exe
                // and icon X/bin/App.exe.
                link.SetPath(Path.Combine(thisExeFileInfo.Directory.Parent.FullName, thisExeFileInfo.Name));
                link.SetIconLocation(thisExeFileInfo.FullName.Replace('\\', '/') ?? "", 0);

                IPersistFile file = (IPersistFile)link;
                file.Save(GetShortcutPath(specialFolder), false);
                pinSuccess = true;
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
            }
            return pinSuccess;
        }

        public static bool DeleteShortcut(Environment.SpecialFolder specialFolder)
        {
            bool deleteSuccess = false;
            try
            {
                string shortcutPath = GetShortcutPath(specialFolder);
                if (File.Exists(shortcutPath))
                {
                    File.Delete(shortcutPath);
                }
                // A shortcut that is already missing still counts as success; only an exception
                // returns false.
                deleteSuccess = true;
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
            }
            return deleteSuccess;
        }

        public static string ParseOrgIdFromEndpointUrl(string endpoint)
        {
            if (string.IsNullOrEmpty(endpoint))
            {
                return string.Empty;
            }
            // Everything after the last slash is the org id. For example, an endpoint ending in
            // "/api/123" gives "123", and a trailing slash gives an empty string.
            int orgIdIndex = endpoint.LastIndexOf("/");
            if (orgIdIndex < 0)
                return string.Empty;
            try
            {
                return endpoint.Substring(orgIdIndex + 1, endpoint.Length - orgIdIndex - 1);
            }
            catch (Exception e)
            {
                _Logger.Error($"Error parsing endpoint url. {e}");
                return string.Empty;
            }
        }

        private static Logger _Logger = LogManager.GetCurrentClassLogger();
    }
}
