/*
 * Holds one approved-document entry kept by HomePageContent: its id, a CLM flag, a new flag, a
 * download time and a presentation id.
 */
using System;

namespace SeltaVo.Utils
{
    class HPTrackingItem
    {
        public HPTrackingItem(bool isObjCLM, string objId)
        {
            IsObjCLM = isObjCLM;
            ObjId = objId;
        }

        public bool IsObjCLM { get; set; }
        public DateTime DownloadedDT { get; set; }
        public string ObjId { get; set; }
        public bool IsNew { get; set; }

        public string PresentationId { get; set; }
    }
}
