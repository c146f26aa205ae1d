/*
 * Deletes transaction XML files whose last write time is more than 60 days before now, first from
 * the user's transaction folder and then from its Processed subfolder if that exists. Files that
 * cannot be deleted are skipped, and any other error ends the sweep silently.
 */
using System;
using System.IO;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces.Core;

namespace Tortenex.CrmDesktop.Services.Core
{
    public class ClearTransactionService : IClearTransactionService
    {
        private readonly ICommonFolderPathProvider _commonFolderPathProvider;

        public ClearTransactionService(ICommonFolderPathProvider commonFolderPathProvider)
        {
            _commonFolderPathProvider = commonFolderPathProvider;
        }

        public void ClearOldTransactions()
        {
            try
            {
                  // read all files within the transaction folder, if older than 60 days then delete
                DateTime today = DateTime.Now;
                // The cutoff carries the current time of day. For example, at 10:00 a file last
                // written 60 days earlier at 09:59 is deleted, while one written at 10:01 is kept.
                // Both sides are in local time.
                today = today.AddDays(-60);
                  
                  // The VTransUserFolder getter creates the folder if it is missing, so GetFiles
                  // normally finds an existing directory.
                  DirectoryInfo tDir = new DirectoryInfo(_commonFolderPathProvider.VTransUserFolder);
                  FileInfo[] fileList = tDir.GetFiles("*.xml"); 
                  //dir list directory
                  foreach (FileInfo fi in fileList)
                  {
                      var fileDate = fi.LastWriteTime;
                      if (fileDate.CompareTo(today)<0) 
                      {
                          try
                          {
                            File.Delete(fi.FullName);
                          }
                          catch 
                          {
                             //file is being used
                          }
                      }
                  }
                  //PROCESSED FOLDER
                  string tPath = _commonFolderPathProvider.ProcessedFolder;
                  // The Processed folder is never created here, so the check avoids a
                  // DirectoryNotFoundException ending the sweep.
                  if(Directory.Exists(tPath))
                  {
                      DirectoryInfo pDir = new DirectoryInfo(tPath);
                      FileInfo[] pFileList = pDir.GetFiles("*.xml"); 
                      foreach (FileInfo fi in pFileList)
                      {
                          var pFileDate = fi.LastWriteTime;
                          if (pFileDate.CompareTo(today) < 0)
                          {
                              try
                              {
                                  fi.Delete();
                              }
                              catch
                              {
                                  //file is being used
                              }
                          }
                      }
                  }
            }
            catch 
            {
                  //suppress any errors
                  return;
            }
        }
    }
}
