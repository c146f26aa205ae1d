using System;
using System.IO;
using System.Linq;
using SeltaVo.Service;

namespace SeltaVo.Utils
{
	/// <summary>
	/// Small file helpers; failures are logged or swallowed and reported as a null return.
	/// </summary>
	public sealed class VFileInfo 
	{
		public static string CreateFile(string folder, string fileName, byte[] content)
		{
			try
			{
                String filePath = null;
                // A missing folder returns null without creating it; a null or empty content
                // returns the path without writing a file.
                if (Directory.Exists(folder))
                {
                    filePath = Path.Combine(folder, fileName);
                    if (content != null && content.Length > 0)
                    {
                        // FileMode.Create overwrites an existing file of the same name.
                        using (FileStream newStream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
                        {
                            newStream.Write(content, 0, content.Length);
                            newStream.Flush();
                        }
                    }
                }
                return filePath;
			}
			catch (Exception ex)
			{
				Logger.Error("CreateFile" + folder + "\\" + fileName, ex.Message);
				return null;
			}
		}

		public static void DeleteFile(string filename)
		{
			if (string.IsNullOrEmpty(filename))
				return;

			try
			{
				File.Delete(filename);
			}
			catch (Exception ex)
			{
				Logger.Error("DeleteFile:" + filename, ex.Message);
			}
		}

        public static string CreateFileInAppTempFolder(string fileName)
        {
            try
            {
                if (string.IsNullOrEmpty(fileName))
                {
                    return null;
                }

                // Only builds the path in the temp folder; nothing is created on disk.
                return Path.Combine(Path.GetTempPath(), fileName);
            }
            catch (Exception ex)
            {
                Logger.Error("CreateFileInTempFolder:" + fileName, ex.Message);
                return null;
            }
        }

        public static string CreateFileInAppTempFolder(string fileName, byte[] content)
        {
            // An empty array is allowed and yields a zero-length file.
            if (string.IsNullOrEmpty(fileName) || content == null)
            {
                return null;
            }

            try
            {
                string fullFileName = CreateFileInAppTempFolder(fileName);
                if (!string.IsNullOrEmpty(fullFileName))
                {
                    using (FileStream reportFile = File.Open(fullFileName, FileMode.Create, FileAccess.ReadWrite))
                    {
                        reportFile.Write(content, 0, content.Length);
                        reportFile.Flush();
                    }
                }

                return fullFileName;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Removes invalid characters from fileName (if description is a valid name). Does not check length of path/name
        /// </summary>
        /// <param name="extension">file name extension</param>
        /// <param name="description">proposed name without extension</param>
        /// <returns>name of the file to use (should be checked against mime type)</returns>
        public static String MakeAcceptableFileName(string extension, string description)
        {
            // remove invalid characters from description
            string fileName = string.Empty;
            if (!string.IsNullOrWhiteSpace(description))
            {
                fileName = description.Trim();
            }

            // clean extension
            string ext = string.Empty;
            if (!string.IsNullOrWhiteSpace(extension))
            {
                ext = "." + extension.Trim().TrimStart('.');
            }

            // no description
            if (string.IsNullOrEmpty(fileName))
            {
                // Without a description the name is the current tick count, e.g.
                // "638400000000000000.pdf".
                return DateTime.Now.Ticks + ext;
            };

            // replace invalid characters
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(c, '-');
            }

            // add extension, if any
            if (string.IsNullOrEmpty(ext))
            {
                return fileName;
            }

            // if the file name does not end with the ext, then add it
            return (!fileName.ToLower().EndsWith(ext.ToLower())) ? (fileName + ext) : (fileName);
        }

        /// <summary>
        /// Make sure path is allowed length, then make an acceptable file name with syntax checking
        /// </summary>
        /// <param name="folderName">desired folder (can end with '\\' or not)</param>
        /// <param name="fileName">Name of file (syntax checked and length checked), can have extension included or not</param>
        /// <param name="extension">A null/empty string means the actual extension will be used</param>
        /// <returns>proper name of the file (not all pieces are used due to lame OS restrictions)</returns>
        public static String MakeAcceptableFullPathFileName(string folderName, string fileName, string extension = null)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return fileName;
            }

            string allowedFileName = fileName.Trim();
            // The folder always ends with exactly one backslash, e.g. "C:\\tmp\\\\" becomes
            // "C:\\tmp\\".
            string folder = (folderName ?? string.Empty).TrimEnd('\\') + "\\";

            // get extension if none has been specified
            string ext = (string.IsNullOrWhiteSpace(extension) ? Path.GetExtension(allowedFileName) : extension);

            // resize fileName if longer than allowed
            int excessLength = folder.Length + allowedFileName.Length - 258; // seems that 260 is too much
            if (excessLength > 0)
            {
                // path + ext shouldn't exceed 255 - 4
                var newLen = allowedFileName.Length - (excessLength + ext.Length);
                // Substring throws if the extension plus excess is longer than the name.
                allowedFileName = allowedFileName.Substring(0, newLen).Trim();
            }

            // remove invalid file name characters, ensure extension
            return MakeAcceptableFileName(ext, allowedFileName);
        }
    }
}
