/*
 * Keeps two in-memory lists of downloaded items, approved documents (AE) and CLM objects, and
 * stores them as a semicolon-separated text file in the media folder. Prepare reads the file: two
 * header lines set the last version number and the delta flag, and the remaining lines go to the
 * AE or CLM list by their trailing tag. The update methods add or refresh entries, giving each new
 * CLM entry a version one above the last version read. SaveContentDataFile rewrites the whole file
 * from the lists, leaving out entries older than a one-year cutoff. DeleteContentDataFile removes
 * the file and empties both lists. File errors are caught and not passed to callers.
 */
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Windows.Storage;
using System;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using CommonServiceLocator;
using System.Globalization;

namespace SeltaVo.Utils
{
    class HomePageContent
    {

        const string HomePageContentFile = "HomePageContent.txt";
        
        /// <summary>
        /// Each data line ends with one of these tags, which is how a line is routed to the AE
        /// parser or the CLM parser.
        /// </summary>
        const string ForApprovedDoc = "[AE]"; 
        const string ForCLMKeyMessage = "[CLM]";

        const string LastVersionString = "LastVersionNumber=";
        const string DeltaBetwenSyncString = "DeltaBetweenSync=";
        /// <summary>
        /// Set from the file header on read and from the save argument on save.
        /// IsChangeBetweenSyncForZeroDayThershold returns it.
        /// </summary>
        bool _deltaBetweenSync;
        /// <summary>
        /// Read from the file header. It stays 0 when no file exists, so the first CLM entry added
        /// gets version 1.
        /// </summary>
        int _lastVersionNumber = 0;

        /// <summary>
        /// Taken once in the constructor as one year before that moment. An instance that lives
        /// long keeps the same cutoff.
        /// </summary>
        readonly DateTime _backupThersholdDateTime;

        public List<HPTrackingItem> ContentDataAE { get; private set; }

        public List<HPTrackingCLM> ContentDataCLM { get; private set; }

        /// <summary>
        /// Resolved through the service locator when the object is built, so the locator must
        /// already be set up before any instance is created.
        /// </summary>
        readonly ICommonFolderPathProvider _commonFolderPathProvider =
            ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>();

        public HomePageContent()
        {
            ContentDataAE = new List<HPTrackingItem>();
            ContentDataCLM = new List<HPTrackingCLM>();
            _backupThersholdDateTime = DateTime.Now.AddYears(-1);
        }

        /// <summary>
        /// A null entry is ignored. Otherwise the entry is always appended, even if one with the
        /// same id already exists.
        /// </summary>
        public void UpdateContentDataCLM(HPTrackingCLM clm)
        {
            if (clm == null)
                return;

            AddContentDataWithNextVersionNumber(clm);
        }

        public void UpdateContentDataAE(string approvedDocId, DateTime downloadedDateTime)
        {
            if (string.IsNullOrEmpty(approvedDocId))
                return;

            // An existing entry only gets a new date and a cleared CLM flag; its IsNew value is
            // kept. A new entry starts with IsNew true.
            var existing = ContentDataAE.FirstOrDefault(x => x.ObjId == approvedDocId);
            if (existing != null)
            {
                existing.DownloadedDT = downloadedDateTime;
                existing.IsObjCLM = false;
                return;
            }
            else
            {
                var track = new HPTrackingItem(false, approvedDocId)
                {
                    IsNew = true, 
                    DownloadedDT = downloadedDateTime
                };
                ContentDataAE.Add(track);
            }
        }

        public void RemoveContentDataCLM(string id, int version)
        {
            // Negative versions are rejected. Entries whose version field could not be parsed are
            // read as -1, so they cannot be removed here.
            if (string.IsNullOrEmpty(id) || version < 0)
                return;

            // Only the first entry that matches both id and version is removed.
            var existing = ContentDataCLM.FirstOrDefault(x => x.ObjId == id && x.Version == version);
            if (existing != null)
            {
                ContentDataCLM.Remove(existing);
            }
        }

        public async Task SaveContentDataFile(bool deltaBetweenSync = false)
        {
            try
            {
                // With both lists empty nothing is written, the existing file is left as it is,
                // and the delta flag is not updated.
                if (this.ContentDataCLM.Count + this.ContentDataAE.Count == 0)
                    return;

                // Every entry has to pass this cutoff to be written. Entries older than one year
                // are dropped from the file on the next save.
                var thresholdDateTime = this.BackupThersholdDateTime();

                var sb = new System.Text.StringBuilder();

                //Find the newest version number
                if (this.ContentDataCLM.Count > 0)
                {
                    // Takes the highest version in the list, including entries that the date
                    // filter will leave out. For example, versions 1, 4 and 2 write
                    // "LastVersionNumber=4".
                    var lastClmContent = this.ContentDataCLM.OrderByDescending(x => x.Version).ToList().First();
                    sb.AppendLine(string.Format("{0}{1}", HomePageContent.LastVersionString, lastClmContent.Version));
                }

                _deltaBetweenSync = deltaBetweenSync;
                sb.AppendLine(string.Format("{0}{1}", HomePageContent.DeltaBetwenSyncString, _deltaBetweenSync));

                // AE line format is id;new-or-updated;date;[AE]. The "g" format with the invariant
                // culture writes MM/dd/yyyy HH:mm, so seconds are lost on a round trip.
                foreach (var item in this.ContentDataAE.Where(x => x.DownloadedDT >= thresholdDateTime).ToList())
                {
                    sb.AppendLine(string.Format("{0};{1};{2};{3}", item.ObjId, BoolToSymbolStr(item.IsNew), 
                        item.DownloadedDT.ToString("g", CultureInfo.InvariantCulture), ForApprovedDoc));
                }
                // CLM lines are always written with six fields, key messages included:
                // id;type;new-or-updated;version;date;[CLM].
                foreach (var item in this.ContentDataCLM.Where(x => x.DownloadedDT >= thresholdDateTime).ToList())
                {
                    sb.AppendLine(string.Format("{0};{1};{2};{3};{4};{5}", item.ObjId, item.ObjType, BoolToSymbolStr(item.IsNew),
                        item.Version, item.DownloadedDT.ToString("g", CultureInfo.InvariantCulture),ForCLMKeyMessage));
                }

                //Save to text
                var folder = _commonFolderPathProvider.MediaFolder;
                // The folder must exist before GetFolderFromPathAsync can open it.
                if (!System.IO.Directory.Exists(folder))
                    System.IO.Directory.CreateDirectory(folder);
                var storageFolder = await Windows.Storage.StorageFolder.GetFolderFromPathAsync(folder);
                // ReplaceExisting overwrites the whole file, so the file always mirrors the
                // current lists after the filter.
                StorageFile fileHomePage = await storageFolder.CreateFileAsync(HomePageContentFile, CreationCollisionOption.ReplaceExisting);
                await Windows.Storage.FileIO.WriteTextAsync(fileHomePage, sb.ToString());
                sb = null;
            }
            catch (Exception) { }
        }

        public async Task DeleteContentDataFile()
        {
            try
            {
                var folder = _commonFolderPathProvider.MediaFolder;
                if (Directory.Exists(folder))
                {
                    var storageFolder = await Windows.Storage.StorageFolder.GetFolderFromPathAsync(folder);
                    // GetFileAsync throws when the file is absent. The catch swallows that, and
                    // the finally block still empties both lists.
                    if (await storageFolder.GetFileAsync(HomePageContentFile) is StorageFile fileToDelete)
                    {
                        await fileToDelete.DeleteAsync();
                    }
                }
            }
            catch { }
            finally 
            {
                this.ContentDataAE.Clear();
                this.ContentDataCLM.Clear();
            }
        }

        /// <summary>
        /// Call this before adding CLM entries. Otherwise version numbering starts again from 1,
        /// and a later read replaces both lists, discarding anything added before it.
        /// </summary>
        public async Task Prepare()
        {
            await this.ReadContentDataFile();
        }

        /// <summary>
        /// Returns the flag last read from the file header or last passed to SaveContentDataFile.
        /// </summary>
        public bool IsChangeBetweenSyncForZeroDayThershold()
        {
            return this._deltaBetweenSync;
        }

        /// Private ///
        private async Task ReadContentDataFile()
        {
            // Both parsers get the same lines. Each one keeps only the lines carrying its own tag
            // and skips the rest.
            List<string> list = await this.GetFileContentAndVersionNumber();
            this.GetDataForAE(list);
            this.GetDataForCLM(list);
        }

        private async Task<List<string>> GetFileContentAndVersionNumber()
        {
            try
            {
                StorageFile file = null;
                var folder = _commonFolderPathProvider.MediaFolder;
                if (Directory.Exists(folder))
                {
                    var storageFolder = await Windows.Storage.StorageFolder.GetFolderFromPathAsync(folder);
                    // TryGetItemAsync returns null for a missing file, and the cast gives null for
                    // a folder. Either way an empty list is returned.
                    file = await storageFolder.TryGetItemAsync(HomePageContentFile) as StorageFile;
                }

                if (file == null) //No file
                {
                    return new List<string>();
                }

                List<string> lines = new List<string>();
                bool readVersionNumber = false;
                bool readDeltaForDays = false;
                var background = await Windows.Storage.FileIO.ReadTextAsync(file);
                // Splitting on both '\r' and '\n' with empty entries removed handles CRLF line
                // endings without producing blank lines.
                foreach (var line in background.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (line == null)
                        continue;
                    var str = line.Trim();
                    // Each header is taken only once. A second header line of the same kind falls
                    // through to the data lines, and both parsers then reject it because it has no
                    // tag.
                    if (!readVersionNumber && GetVersionString(str))
                    {
                        readVersionNumber = true;
                    }
                    else if (!readDeltaForDays && GetDeltaChangedString(str))
                    {
                        readDeltaForDays = true;
                    }
                    else //normal string
                    {
                        if (!string.IsNullOrEmpty(str))
                            lines.Add(str);
                    }
                }
                return lines;
            }
            catch (Exception) { }
            return new List<string>();
        }

        private bool GetVersionString(string line)
        {
            int version;
            if (!string.IsNullOrEmpty(line) 
                && line.StartsWith(LastVersionString)
                && int.TryParse(line.Replace(LastVersionString, ""), out version)
                )
            {
                _lastVersionNumber = version;
                return true;
            }
            return false;
        }
        private bool GetDeltaChangedString(string line)
        {
            bool value;
            if (!string.IsNullOrEmpty(line) 
                && line.StartsWith(DeltaBetwenSyncString)
                && bool.TryParse(line.Replace(DeltaBetwenSyncString, ""), out value)
                )
            {
                _deltaBetweenSync = value;
                return true;
            }
            return false;
        }

        private void GetDataForAE(List<string> lines)
        {
            List<HPTrackingItem> list = new List<HPTrackingItem>();
            foreach (var line in lines)
            {
                if (string.IsNullOrEmpty(line))
                    continue;
                string id;
                bool isNew;
                DateTime downloadedDateTime;
                bool forCLM;
                if (GetLineDataAE(line.Trim(), out id, out isNew, out downloadedDateTime, out forCLM))
                {
                    var track = new HPTrackingItem(forCLM, id)
                    {
                        IsNew = isNew,
                        DownloadedDT = downloadedDateTime
                    };
                    list.Add(track);
                }
            }
            // Replaces the list entirely rather than merging into it.
            this.ContentDataAE = list;
        }

        private void GetDataForCLM(List<string> lines)
        {
            DateTime thresholdDateTime = BackupThersholdDateTime();
            List<HPTrackingCLM> list = new List<HPTrackingCLM>();

            foreach (var line in lines)
            {
                if (string.IsNullOrEmpty(line))
                    continue;
                HPTrackingCLM track = null;
                if (GetLineDataCLM(line.Trim(), thresholdDateTime, out track))
                {
                    list.Add(track);
                }
            }
            // Replaces the list entirely. CLM lines older than the cutoff were already rejected
            // during parsing.
            this.ContentDataCLM = list;
        }

        private void AddContentDataWithNextVersionNumber(HPTrackingCLM item)
        {
            // The counter is not advanced here, so every entry added between two reads gets the
            // same version. For example, LastVersionNumber=3 gives each new entry version 4.
            item.Version = _lastVersionNumber + 1;
            ContentDataCLM.Add(item);
        }

        // ID1;new/updated;23-12-2015 10:47:35[space]AE; 
        private bool GetLineDataAE(string line, out string id, out bool isNew, out DateTime downloadedDateTime, out bool forCLM)
        {
            id = string.Empty;
            isNew = false;
            downloadedDateTime = DateTime.MaxValue;
            forCLM = false;

            if (!line.EndsWith(ForApprovedDoc))
                return false;

            // Empty fields are removed, so a trailing ';' does not change the count. A valid line
            // has exactly four fields.
            var items = line.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (items.Length == 4)
            {
                id = items[0].Trim();
                isNew = SymbolStrToBool(items[1].Trim());

                // AE entries are not date-filtered on read. Only saving drops the old ones.
                if (DateTime.TryParse( items[2].Trim(), CultureInfo.InvariantCulture,  DateTimeStyles.None, out downloadedDateTime))
                    return true; //end of code
            }
            return false;
        }

        // ID2;[Presentation];new/updated;1;DATE;CLM
        // ID3;[Slide];new/updated;1;DATE;CLM
        // ID1;new/updated;DATE(Keymessage has no versioning);CLM;
        private bool GetLineDataCLM(string line, DateTime thresholdDateTime, out HPTrackingCLM track)
        {
            track = null;

            int lastitemCntForKMsg = 4; //ID1, ObjType=(KeyMsg),isNew,DATE
            int lastitemCntForOthers = 6; //ID2, ObjType=(Presentation/Slide),isNew,Version, DATE
            string id = string.Empty;
            string objType = string.Empty;
            bool isNew = false;
            DateTime downloadedDateTime = DateTime.Now;

            if (line.EndsWith(ForApprovedDoc))
                return false;

            // Empty fields are kept so the field count stays fixed. A trailing ';' adds an empty
            // field and the line fails the count check.
            var items = line.Split(new char[] { ';' }, StringSplitOptions.None);//Empty until the last

            if (items.Length != lastitemCntForKMsg && items.Length != lastitemCntForOthers)
                return false;

            if (items.Length == lastitemCntForKMsg)
            {
                // A four-field line is id;new-or-updated;date;[CLM]. Its type is set to KeyMsg and
                // its version to 0.
                if (items[3].Trim() != ForCLMKeyMessage)
                    return false;
                
                id = items[0].Trim();
                isNew = SymbolStrToBool(items[1].Trim());
                
                if (DateTime.TryParse(items[2].Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out downloadedDateTime)
                    && downloadedDateTime >= thresholdDateTime
                    )
                {
                    track = new HPTrackingCLM(id, HPTrackingCLM.ObjKeyMsg, isNew, downloadedDateTime);
                    track.Version = 0;
                    return true; //end of code
                }
                return false;
            }
            else if (items.Length == lastitemCntForOthers)
            {
                if (items[5].Trim() != ForCLMKeyMessage)
                    return false;

                id = items[0].Trim();
                objType = items[1];
                isNew = SymbolStrToBool(items[2]);
                // A version field that does not parse becomes -1 instead of rejecting the line.
                int version = GetVersion(items[3]);

                // Lines that are older than the cutoff, or whose date does not parse, are
                // rejected.
                if (DateTime.TryParse(items[4], CultureInfo.InvariantCulture, DateTimeStyles.None, out downloadedDateTime)
                    && downloadedDateTime >= thresholdDateTime
                    )
                {
                    track = new HPTrackingCLM(id, objType, isNew, downloadedDateTime);
                    track.Version = version;
                    return true; //end of code
                }
                return false;
            }

            return false;
        }

        private int GetVersion(string ver)
        {
            int val;
            if (int.TryParse(ver, out val))
            {
                return val;
            }
            return -1;
        }

        private bool SymbolStrToBool(string symbol)
        {
            // Only the exact string "new" counts as new. Any other value, including "New" or an
            // empty field, reads as updated.
            return (symbol == "new" ? true : false);
        }

        //new/updated
        private string BoolToSymbolStr(bool IsNew)
        {
            return (IsNew ? "new" : "updated");
        }

        private DateTime BackupThersholdDateTime()
        {
            // Both the save filter and the CLM read filter use this same fixed cutoff.
            return _backupThersholdDateTime;
        }
    }
}
