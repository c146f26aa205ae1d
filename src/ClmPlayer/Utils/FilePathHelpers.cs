/*
 * Static paths for player resources: bundled WebView2 runtime and data folders, video and PDF
 * viewer pages, all under the application base directory, plus media folders of key messages.
 * Media paths are resolved through the service locator on each access, so they follow whatever
 * provider is registered at that moment.
 */
using System;
using Windows.Storage;
using System.IO;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using MelneDor.Common.Applications.Models;
using MelneDor.HostApp.Applications.ViewModels.Sync;

namespace ClmPlayer.Utils
{
    public class FilePathHelpers
    {
        /// <summary>
        /// Read once, when the type is first used.
        /// </summary>
        private static string _baseFolderPath = AppDomain.CurrentDomain.BaseDirectory;

        public static string MediaFolderPath => ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>().MediaFolder;

        public static string WebView2FixedVersionRuntimePath => Path.Combine(_baseFolderPath, "Microsoft.WebView2.FixedVersionRuntime");

        public static string WebView2FixedVersionRuntimeExePath => Path.Combine(WebView2FixedVersionRuntimePath, "msedgewebview2.exe");

        public static string WebView2UserDataFolderPath => Path.Combine(_baseFolderPath, "Microsoft.WebView2.Data");

        /// <summary>
        /// Logic to determine Asset Location (Local, CDN, Cache)
        /// </summary>
        public static string GetKeyMsgFolderPath(LogicalKeyMessage keyMsg)
        {
            var helper = ServiceLocator.Current.GetInstance<IMultiProductFileHelper>();
            string keyMsgId = keyMsg.KeyMessageId;

            // The shared path is tried first; if it comes back blank or whitespace, the fallback
            // is a folder name under MediaFolderPath, built from the same id, CDN path and CRC.
            string result = helper.GetKMSharedPath(keyMsgId, keyMsg.CdnPath, keyMsg.MediaFileCrc);
            if (string.IsNullOrWhiteSpace(result))
                result = Path.Combine(MediaFolderPath, helper.GetKMSharedOrLegacyFolderName(keyMsgId, keyMsg.CdnPath, keyMsg.MediaFileCrc));

            return result;
        }

        public static string VideoViewerFolderPath => Path.Combine(_baseFolderPath, "VideoViewer");

        public static string PdfJsReaderViewerHtmlPath => Path.Combine(_baseFolderPath, "PdfReader", "web", "viewer.html");

        /// <summary>
        /// Use to compute path to VideoViewer.html file to load in browser.
        /// </summary>
        public static string VideoViewerHtmlPath => Path.Combine(_baseFolderPath, "VideoViewer", "VideoViewer.html");
    }
}
