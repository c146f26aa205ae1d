/*
 * Opens a file with its associated app through the Windows launcher and returns true only when the
 * launch reports success. The FileInfo and string overloads all lead into Launch(string,
 * LauncherOptions), and each one turns any exception into false. The SObject overload first
 * fetches the file through RetrieveFileContent.
 */
using System.Threading.Tasks;
using System.IO;
using Windows.Storage;
using Windows.System;
using SeltaVo.Model;

namespace SeltaVo.Utils
{
    public class FileAssociationLaunch
    {
        public static async Task<bool> Launch(FileInfo storageFile)
        {
            try
            {
                 return await Launch(storageFile.FullName);
            }
            catch
            {
                return false;
            }
        }

        public static async Task<bool> Launch(FileInfo storageFile, LauncherOptions options)
        {
            try
            {
                return await Launch(storageFile.FullName, options);
            }
            catch
            {
                return false;
            }
        }

        public static async Task<bool> Launch(string fullPathFileName)
        {
            try
            {
                LauncherOptions options = new LauncherOptions();

                // UseNone means this app does not ask to stay visible next to the launched app.
                options.DesiredRemainingView = Windows.UI.ViewManagement.ViewSizePreference.UseNone;

                return await Launch(fullPathFileName, options);
            }
            catch
            {
                return false;
            }
        }

        public static async Task<bool> Launch(string fullPathFileName, LauncherOptions options)
        {
            try
            {
                // A null or empty path, or one without an extension such as C:\temp\report,
                // returns false before any file lookup.
                if (string.IsNullOrEmpty(fullPathFileName) || string.IsNullOrEmpty(Path.GetExtension(fullPathFileName)))
                    return false;

                // Null options also give false. A path that resolves to no file makes
                // GetFileFromPathAsync throw, and the catch turns that into false.
                if (options != null && 
                    await StorageFile.GetFileFromPathAsync(fullPathFileName) is StorageFile FileFromPath)
                {
                    return await Launcher.LaunchFileAsync(FileFromPath, options);
                }
                else
                    return false;
            }
            catch
            {
                return false;
            }
       }

        public static async Task<bool> Launch(SObject sobject)
        {
            if (sobject == null)
                return false;

            // This overload has no try/catch, so an exception while fetching the content reaches
            // the caller.
            RetrieveFileContent retrieveFileContent = new RetrieveFileContent(sobject);
            return await Launch(await retrieveFileContent.GetFileWithContent());
        }
    }
}
