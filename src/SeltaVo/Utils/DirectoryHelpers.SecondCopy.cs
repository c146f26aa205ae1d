/*
 * File system helpers that log exceptions and absorb them instead of throwing: one creates a
 * directory, one lists subfolder names and one lists files by name prefix.
 */
using System;
using System.Collections.Generic;

using SeltaVo.Service;
using System.IO;

namespace SeltaVo.Utils
{
	public sealed class DirectoryHelpers
	{
        public static DirectoryInfo CreateDirectory(string folder, string subfolder)
        {
            return CreateDirectory(Path.Combine(folder, subfolder));
        }

        /// <summary>
        /// Returns the existing folder or the newly created one. If either step throws, it logs the
        /// error and returns null.
        /// </summary>
        public static DirectoryInfo CreateDirectory(string folder)
        {
            try
            {
                if(Directory.Exists(folder))
                {
                    return new DirectoryInfo(folder);
                }
                return  Directory.CreateDirectory(folder);
            }
            catch (Exception ex)
            {
                Logger.WriteException("CreateDirectory " + folder, ex);
            }
            return null;
        }

        /// <summary>
        /// Collects bare folder names, not paths. With SearchOption.AllDirectories, equal names in
        /// different branches collapse into one entry. On an error it returns the names gathered so
        /// far.
        /// </summary>
        public static HashSet<String> GetSubFolderNamesQuick(string folder, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            HashSet<String> subFolders = new();
            try
            {
                DirectoryInfo directoryInfo = new(folder);
                var directories = directoryInfo.EnumerateDirectories(searchPattern, searchOption);
                foreach (var directory in directories)
                    subFolders.Add(directory.Name);
            }
            catch (Exception ex)
            {
                Logger.WriteException("GetSubFolderNamesQuick", ex);
            }
            return subFolders;
        }

        /// <summary>
        /// Checks only the top level of folder and returns the full paths of files whose names
        /// start with startWith, compared in the current culture. An empty startWith matches every
        /// file.
        /// </summary>
        public static List<string> GetFilesStartWith(string folder, string startWith)
        {
            List<String> result = new List<String>();
            try
            {
                DirectoryInfo directoryInfo = new(folder);
                FileInfo[] dbFiles = directoryInfo.GetFiles();
                foreach(var file in dbFiles)
                {
                    if(file.Name.StartsWith(startWith))
                    {
                        result.Add(file.FullName);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException("GetFilesStartWith", ex);
            }
            return result;
        }
	}
}
