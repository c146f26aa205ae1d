/*
 * Wraps the WebView2 static version query and the file-system checks for a bundled fixed-version
 * runtime and its user data folder behind ICoreWebView2EnvironmentWrapper.
 */
using ClmPlayer.Utils;
using Microsoft.Web.WebView2.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;

namespace ClmPlayer.Browser
{
    public class CoreWebView2EnvironmentWrapper : ICoreWebView2EnvironmentWrapper
    {
        IFileSystemService _fileSystemService;
        public CoreWebView2EnvironmentWrapper(IFileSystemService fileSystemService)
        {
            _fileSystemService = fileSystemService;
        }
        public string GetAvailableBrowserVersionString()
        {
            return CoreWebView2Environment.GetAvailableBrowserVersionString();
        }

        /// <summary>
        /// Both the runtime folder and its executable must exist for the fixed version to count as
        /// enabled.
        /// </summary>
        public bool IsFixedVersionEnabled()
        {
            return _fileSystemService.FolderExists(FilePathHelpers.WebView2FixedVersionRuntimePath) && 
                _fileSystemService.FileExists(FilePathHelpers.WebView2FixedVersionRuntimeExePath);
        }

        /// <summary>
        /// A missing folder counts as already cleaned; otherwise the result is that of a recursive
        /// delete.
        /// </summary>
        public bool CleanUpUserDataFolder()
        {
            if (!_fileSystemService.FolderExists(FilePathHelpers.WebView2UserDataFolderPath))
                return true;

            return _fileSystemService.DeleteDirectory(FilePathHelpers.WebView2UserDataFolderPath, true);
        }
    }
}
