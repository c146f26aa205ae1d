/*
 * Converts Windows file paths between plain, extended-length and short 8.3 forms. EnsureLongPath
 * adds the \\?\ prefix, rewriting UNC paths to the \\?\UNC\ form, then folds .. segments with
 * NormalizePath. ToShortPath_8point3_Name passes that form to the Win32 GetShortPathName call. It
 * then strips the prefix with RemoveLongPath, so callers get an unprefixed path back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using SeltaVo.Service;

namespace SeltaVo.Utils
{
    public static class FilePathHelpers
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetShortPathName([MarshalAs(UnmanagedType.LPTStr)] string path, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder shortPath, int shortPathLength);

        private const string LongPathPrefix = @"\\?\";
        public static string EnsureLongPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return path;
            }

            path = path.Trim();
            if (path.IndexOf(LongPathPrefix) == -1)
            {
                // Example: \\server\share\a becomes \\?\UNC\server\share\a, and C:\a becomes
                // \\?\C:\a.
                path = path.StartsWith(@"\\") ? LongPathPrefix + @"UNC\" + path.Substring(2) : LongPathPrefix + path;
            }
            return NormalizePath(path);
        }

        public static string NormalizePath(string path)
        {
            var DirectorySeparatorChar = Path.DirectorySeparatorChar;
            // Example: \\?\C:\a\..\b splits into '', '', '?', 'C:', 'a', '..', 'b'. The .. pops a,
            // the empty parts are kept, and the join gives \\?\C:\b. A .. met with an empty stack
            // is dropped.
            if (path.Contains(".."))
            {
                var stack = new Stack<string>();
                var parts = path.Split(DirectorySeparatorChar);
                foreach (var part in parts)
                {
                    if (part.Equals("..", StringComparison.OrdinalIgnoreCase))
                    {
                        if (stack.Count > 0)
                            stack.Pop();
                    }
                    else
                    {
                        stack.Push(part);
                    }
                }
                var list = stack.ToList();
                list.Reverse();
                path = string.Join(DirectorySeparatorChar.ToString(), list.ToArray());
            }
            return path;
        }


    public static string ToShortPath_8point3_Name(string longName)
        {
            try
            {
                if (File.Exists(longName))
                {
                    longName = EnsureLongPath(longName);

                    var shortPathReturnBufferSize = 255;
                    var shortPathBuffer = new StringBuilder(shortPathReturnBufferSize);

                    var shortPath = GetShortPathName(longName, shortPathBuffer, shortPathReturnBufferSize);
                    // A zero return means the call failed; the exception is caught and logged
                    // below, and the method falls back to the input path.
                    if (shortPath == 0)
                    {
                        throw new Exception($"GetShortPathName() failed - error '{Marshal.GetLastWin32Error()}', HR '{Marshal.GetHRForLastWin32Error()}'");
                    }
                    return RemoveLongPath(shortPathBuffer.ToString());
                }
            }
            catch (Exception ex)
            {
                Logger.Error("GetShortPath", $"ToShortPath_8point3_Name {longName} Error {ex.Message} ");
            }

            // Reached when the file does not exist or the lookup failed. It strips any prefix
            // EnsureLongPath added, so the result is the input apart from trimming and, after a
            // failure, folded .. segments.
            return RemoveLongPath(longName);
        }

        private static string RemoveLongPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return path;
            }
            path = path.Trim();
            if (path.IndexOf(LongPathPrefix) == 0)
            {
                // The extra 4 skips the UNC\ after the prefix, so \\?\UNC\server\share becomes
                // \\server\share.
                path = path.StartsWith(LongPathPrefix + @"UNC\") ? @"\\" + path.Substring(LongPathPrefix.Length + 4) : path.Substring(LongPathPrefix.Length);
            }
            return path;
        }
    }
}
