/*
 * Converts Windows paths to and from the \\?\ long-path form and gets a file's 8.3 short name
 * through kernel32. EnsureLongPath adds the prefix and collapses '..' segments.
 * ToShortPath_8point3_Name passes that form to GetShortPathName and strips the prefix again with
 * RemoveLongPath. It falls back to the input path when the file is missing or the call fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Windows.Storage;
using SeltaVo.Service;

namespace SeltaVo.Utils
{
    public static class FilePathHelpers
    {
        const string LongPathPrefix = @"\\?\";

         /// <summary>
         /// Writes the short form of an existing path into the buffer and returns its length, or 0
         /// on failure.
         /// </summary>
         [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetShortPathName(
            [MarshalAs(UnmanagedType.LPTStr)] string path,
            [MarshalAs(UnmanagedType.LPTStr)] StringBuilder shortPath,
            int shortPathLength);

        public static string EnsureLongPath(string path)
        {
            if ((string.IsNullOrWhiteSpace(path)))
                return path;
        
            path = path.Trim();
            // The prefix is added only when it appears nowhere in the path. \\server\share becomes
            // \\?\UNC\server\share, and C:\a becomes \\?\C:\a.
            if (path.IndexOf(LongPathPrefix) == -1)
            {
                path = path.StartsWith(@"\\") ? LongPathPrefix + @"UNC\" + path.Substring(2) : LongPathPrefix + path;
            }

            return NormalizePath(path);
        }

        public static string NormalizePath(string path)
        {
            char seperator = System.IO.Path.DirectorySeparatorChar;

            // Each '..' pops the segment before it, so C:\a\b\..\c becomes C:\a\c. A '..' with
            // nothing to pop is dropped, and '.' segments are kept.
            if (path.Contains(".."))
            {
                Stack<string> pathStructure = new Stack<string>();
                foreach (string portion in path.Split(seperator))
                {
                    if (portion.Equals(".."))
                    {
                        if (pathStructure.Count > 0)
                            pathStructure.Pop();
                    }
                    else
                    {
                        pathStructure.Push(portion);
                    }
                }
                List<string> directortyList = pathStructure.ToList();
                // The stack lists segments starting from the last one pushed, so the list is
                // reversed to restore path order.
                directortyList.Reverse();
                path = string.Join(seperator.ToString(), directortyList.ToArray());
            }

            return path;
        }

        public static string ToShortPath_8point3_Name(this string longName)
        {
            try
            {
                //Microsoft:  This method is designed to work with files. If the file does not exist, it will fail.
                //Unfortunatly we need to return the name even if the file doesn't exist
                if (System.IO.File.Exists(longName))
                {
                    longName = FilePathHelpers.EnsureLongPath(longName);

                    int length = 255;
                    StringBuilder sb = new StringBuilder(length);

                    int result = FilePathHelpers.GetShortPathName(longName, sb, length);
                    if (result == 0)
                    {
                        Exception exception = new Exception(String.Format("GetShortPathName() failed - error '{0}', HR '{1}'",
                            Marshal.GetLastWin32Error(), Marshal.GetHRForLastWin32Error()));
                        throw exception;
                    }

                    return FilePathHelpers.RemoveLongPath(sb.ToString());
                }
            } catch (Exception ex) { Logger.Error("GetShortPath", $"ToShortPath_8point3_Name {longName} Error {ex.Message} "); }

            // Reached when the file is missing or the lookup failed. The prefix is stripped
            // because longName may already carry it from EnsureLongPath.
            return FilePathHelpers.RemoveLongPath(longName);
        }

        private static string RemoveLongPath(string path)
        {
            if ((string.IsNullOrWhiteSpace(path)))
                return path;
            
            path = path.Trim();
            if (path.IndexOf(LongPathPrefix) == 0)
            {
                path = path.StartsWith(LongPathPrefix + @"UNC\") ? @"\\" + path.Substring(LongPathPrefix.Length + 4) : path.Substring(LongPathPrefix.Length);
            }

            return path;
        }
    }
}
