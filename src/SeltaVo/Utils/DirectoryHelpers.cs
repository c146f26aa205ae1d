using System;
using System.Collections.Generic;
using System.IO;
using SeltaVo.Service;

namespace SeltaVo.Utils
{
    public sealed class DirectoryHelpers
    {
        /// <summary>
        /// Create a directory. 
        /// Return the DirectoryInfo if the operation is successful
        /// </summary>
        public static DirectoryInfo CreateDirectory(string folder, string subfolder)
        {
            // Path.Combine drops folder when subfolder is rooted, so an absolute subfolder is
            // created as given.
            return CreateDirectory(Path.Combine(folder, subfolder));
        }

        /// <summary>
        /// Create a directory. 
        /// Return the DirectoryInfo if the operation is successful
        /// </summary>
        public static DirectoryInfo CreateDirectory(string folder)
        {
            DirectoryInfo returnInfo = null;
            try
            {
                if (Directory.Exists(folder))
                    returnInfo = new DirectoryInfo(folder);
                else
                    returnInfo = Directory.CreateDirectory(folder);
            }
            catch (Exception e)
            {
                Logger.WriteException("CreateDirectory " + folder, e);
            }
            return returnInfo;
        }

        /// <summary>
        /// We don't need DirectoryInfo.
        /// pretty quick on SSD drive
        /// on mechanicl drive 700-800 folders is better to cache list
        /// </summary>
        public static HashSet<string> GetSubFolderNamesQuick(string folder, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            HashSet<string> returnList = new HashSet<string>();

            try
            {
                DirectoryInfo di = new DirectoryInfo(folder);
                foreach (var subDi in di.EnumerateDirectories(searchPattern, searchOption))
                {
                    returnList.Add(subDi.Name);
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("GetSubFolderNamesQuick", e);
            }
            return returnList;
        }

        /// <summary>
        /// pretty quick on SSD drive
        /// on mechanicl drive 700-800 folders is better to cache list
        /// </summary>
        public static List<string> GetFilesStartWith(string folder, string startWith)
        {
            List<string> returnList = new List<string>();

            try
            {
                DirectoryInfo di = new DirectoryInfo(folder);
                foreach (var fi in di.GetFiles())
                {
                    if (fi.Name.StartsWith(startWith))
                    {
                        returnList.Add(fi.FullName);
                    }
                }

            }
            catch (Exception e)
            {
                Logger.WriteException("GetFilesStartWith", e);
            }
            return returnList;
        }
    }
}
