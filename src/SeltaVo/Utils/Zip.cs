/*
 * Finds branding and home-page images in the content folder, builds image sources that bypass
 * caching, and moves files in and out of zip archives. Unzipping writes each named entry into a
 * target folder, refusing entries whose resolved path leaves that folder and creating subfolders
 * as it goes. Zipping gathers the user folder's save and submit XML files into one archive, up to
 * 5000, and returns those written. Folder paths and the home image prefix come from services
 * fetched through the service locator on every access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using CommonServiceLocator;
using Microsoft.UI.Xaml.Media.Imaging;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Service;

namespace SeltaVo.Utils;

/// <summary>
/// One implementation of IUserContentConstants; UserContentUtils uses the dotted form as the
/// file-name prefix for the home page image.
/// </summary>
public class MedicalUserContentConstants : IUserContentConstants {
    public string VMOBILE_IMAGE_HOME => "vmobile-image-medical";
    public string VMOBILE_IMAGE_HOME_DOT => "vmobile-image-medical.";
}

public class UserContentUtils {
    private static ICommonFolderPathProvider CommonFolderPathProvider => ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>();

    /// <summary>
    /// IsImageFileSupported compares these without regard to case.
    /// </summary>
    public static readonly string[] SupportedImageExtensions = [
        ".png", ".jpg", ".jpeg", ".gif", ".bmp"
    ];

    public static readonly string CONTENT_BRANDING = "content_branding.";
    public static readonly string ORDER_LOGO = "order_logo.";
    public static readonly string CONSENT_LOGO = "consent_logo.";
    public static readonly string VMOBILE_IMAGE_DEFAULT_PATH = "ms-appx:///CRMDesktopResources/Assets/vmobile-image.png";
    public static readonly string LOGIN_NO_CUSTOMER_DEFINED_FALLBACK_IMAGE = "ms-appx:///CRMDesktopResources/Assets/login-tortenex.png";

    public static string VMOBILE_IMAGE_HOME => ServiceLocator.Current.GetInstance<IUserContentConstants>().VMOBILE_IMAGE_HOME;
    public static string VMOBILE_IMAGE_HOME_DOT => ServiceLocator.Current.GetInstance<IUserContentConstants>().VMOBILE_IMAGE_HOME_DOT;
    public static List<string> excludeList = new List<string>() { "vmobile-image-home", "vmobile-image-medical" };

    /// <summary>
    /// Takes the files whose names start with the prefix, keeps only supported images, and returns
    /// the first as a path with a query suffix. It returns an empty string when the folder is
    /// missing or nothing matches.
    /// </summary>
    public static string GetContentImagePath(string fileNameStartsWith) {
        var folder = CommonFolderPathProvider.ContentFolder;
        if (Directory.Exists(folder)) {
            var files = DirectoryHelpers.GetFilesStartWith(folder, fileNameStartsWith).Where(x => IsImageFileSupported(x)).ToList();
            if (files.Count > 0) {
                var fileName = files[0];
                // Going through Uri gives a forward-slash AbsolutePath, and UnescapeDataString
                // turns escaped characters such as spaces back into their plain form.
                var uri = new Uri(fileName);

                // Must append a unique value to bust cache
                return Uri.UnescapeDataString(uri.AbsolutePath + "?" + DateTime.Now);
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// IgnoreImageCache makes the image reload from its source instead of reusing a cached copy for
    /// the same URI.
    /// </summary>
    public static BitmapImage GetBitmapImageFromUri(string imagePath) {
        return new BitmapImage {
            UriSource = new Uri(imagePath),
            CreateOptions = BitmapCreateOptions.IgnoreImageCache
        };
    }
    
    public static string GetImagePathHomePage() {
        return UserContentUtils.GetContentImagePath(UserContentUtils.VMOBILE_IMAGE_HOME_DOT);
    }

    public static string GetImagePathContentBranding() {
        return UserContentUtils.GetContentImagePath(UserContentUtils.CONTENT_BRANDING);
    }

    /// <summary>
    /// Example: "Logo.PNG" is accepted and "logo.svg" is not; ToLower uses the current culture.
    /// </summary>
    public static bool IsImageFileSupported(string imageFilename) {
        foreach (var extension in SupportedImageExtensions) {
            if (imageFilename.ToLower().EndsWith(extension.ToLower())) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Checks one exact name, with no prefix or extension matching as in GetContentImagePath.
    /// </summary>
    public static bool ContentFileExists(string fileName) {
        return File.Exists(Path.Combine(CommonFolderPathProvider.ContentFolder, fileName));
    }
}

public class ZipUtils {
    private static ICommonFolderPathProvider CommonFolderPathProvider => ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>();

    // UNZIP route

    public static bool UnZipStream(DirectoryInfo folder, Stream zipStream) {
        // The result is false if any entry fails to extract, even when later entries succeed.
        bool process = true;
        // An empty stream counts as failure without opening an archive; reading Length and seeking
        // need a seekable stream.
        if (zipStream.Length > 0) {
            try {
                // Rewinds first so that a stream the caller has just written is read from its
                // start.
                zipStream.Seek(0, SeekOrigin.Begin);
                using ZipArchive zip = new(zipStream, ZipArchiveMode.Read, true, Encoding.UTF8);
                foreach (var entry in zip.Entries) {
                    // Directory entries have an empty Name and are skipped; their folders are
                    // created when a file inside them is extracted.
                    if (!string.IsNullOrWhiteSpace(entry.Name)) {
                        process &= ExtractFile(folder, entry);
                    }
                }
            } catch (Exception) {
                // A corrupt archive, or an exception from opening an entry, makes the whole result
                // false.
                process = false;
            }
        } else {
            process = false;
        }
        return process;
    }

    /// <summary>
    /// Returns true without writing anything when folder is null.
    /// </summary>
    static bool ExtractFile(DirectoryInfo folder, ZipArchiveEntry entry) {
        bool process = true;
        if (folder == null) {
            return process;
        }

        // the entry must resolve to a location inside the target folder
        var basePath = Path.GetFullPath(folder.FullName);
        // The trailing separator stops a sibling such as "data2" from passing the prefix check
        // against "data".
        if (!basePath.EndsWith(Path.DirectorySeparatorChar)) {
            basePath += Path.DirectorySeparatorChar;
        }
        var destinationPath = Path.GetFullPath(Path.Combine(basePath, entry.FullName));
        // Example: an entry named "../x.txt" resolves outside basePath, so it is refused with
        // false and nothing is written.
        if (!destinationPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)) {
            return false;
        }

        //first create the folder path if not exists
        var allFolders = entry.FullName.Split('/').ToList();
        allFolders.RemoveAt(allFolders.Count() - 1);  //remove the file name to get just the folders
        foreach (var f in allFolders) {
            folder = DirectoryHelpers.CreateDirectory(folder.FullName, f);
        }

        // Opening the entry is outside the try, so a failure there reaches the catch in
        // UnZipStream.
        using var fileToReadStream = entry.Open();
        {
            try {
                // FileMode.Create replaces any existing file of the same name.
                using var writeFileStream = new FileStream(Path.Combine(folder.FullName, entry.Name), FileMode.Create, FileAccess.ReadWrite);

                fileToReadStream.CopyTo(writeFileStream);
                writeFileStream.Flush();
            }
            catch (Exception e) {
                Logger.WriteException("Extract File", e);
                process = false;
            }

        }
        return process;
    }

    // Zip out route
    public static IList<FileInfo> ZipFiles(string zipFile) {
        // Only top-level *.xml files in the user folder are considered. The returned list holds
        // just the files copied into the archive, and it is empty when zipFile is null or there is
        // no XML file.
        DirectoryInfo folderInfo = new DirectoryInfo(CommonFolderPathProvider.VTransUserFolder);
        FileInfo[] allFiles = folderInfo.GetFiles("*.xml");

        List<FileInfo> zippedFiles = new List<FileInfo>();

        // In this case no archive file is created at zipFile.
        if (zipFile == null || allFiles.Count() == 0) {
            return zippedFiles;
        }

        int zipCount = 0;

        // FileMode.Create overwrites any earlier archive at that path.
        using (FileStream fileToWrite = new FileStream(zipFile, FileMode.Create, FileAccess.ReadWrite))
        using (ZipArchive archive = new ZipArchive(fileToWrite, ZipArchiveMode.Create)) {
            foreach (var file in allFiles) {
                // we don't expect to save more than 5000 items concurrently
                //adding a hard limit to the number of files to send as a safety
                if ((file.Name.StartsWith("save") || file.Name.StartsWith("submit"))) {
                    // The check comes before each addition, so no more than 5000 files reach the
                    // archive.
                    if (zipCount >= 5000) {
                        break;
                    }
                    try {
                        using (Stream fileToSaveStream = archive.CreateEntry(file.Name).Open()) {
                            using (FileStream fileToSendStram = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
                                fileToSendStram.CopyTo(fileToSaveStream);

                            zippedFiles.Add(file);
                            zipCount++;
                        }
                    }
                    catch (Exception e) {
                        // A file that fails is logged and left out of the returned list, and the
                        // loop goes on to the next file.
                        ActivityLog.updateActionLog("ZipFiles", file.Name, e.Message, ActivityLog.logid.noId);
                    }
                }
            }
        }
        return zippedFiles;
    }
}
