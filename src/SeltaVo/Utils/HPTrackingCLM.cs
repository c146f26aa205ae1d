/*
 * Holds one tracked CLM object (a presentation, slide or key message, named by the three type
 * constants) with its id, new-or-updated flag, version number and download time. HomePageContent
 * reads and writes these records.
 */
using System;

namespace SeltaVo.Utils
{
    class HPTrackingCLM
    {
        public static string ObjPresentation = "Presentation";
        public static string ObjSlide = "Slide";
        public static string ObjKeyMsg = "KeyMsg";

        public HPTrackingCLM(string objId, string objType, bool isNew) : this(objId, objType, isNew, null) { }

        public HPTrackingCLM(string objId, string objType, bool isNew, DateTime? downloaded)
        {
            this.ObjId = objId ?? string.Empty;
            this.ObjType = objType ?? string.Empty;
            this.IsNew = isNew;
            // A missing download time becomes DateTime.MaxValue, which is never below the one-year
            // cutoff, so the entry is never dropped by the date filter in
            // HomePageContent.SaveContentDataFile.
            this.DownloadedDT = downloaded.HasValue ? downloaded.Value : DateTime.MaxValue;
            this.Version = 0;
        }

        public string ObjId { get; set; }

        public string ObjType { get; set; }

        public bool IsNew { get; set; }

        public int Version { get; set; }

        public DateTime DownloadedDT { get; set; }

        public override string ToString()
        {
            // Gives type, id and flag joined by '|', for example "Slide|ID3|False".
            return string.Format("{0}|{1}|{2}", this.ObjType, this.ObjId, this.IsNew);
        }
    }
}
