/*
 * Currency record made of plain auto-properties. Assigning them raises no change notification, so
 * bound views do not refresh on their own.
 */
using System;
using SQLite;

namespace SeltaVo.Model
{
    public class MCurrency : SObject
    {
        public MCurrency() : base() { SObjName = "currency__sys"; }
        
        public string rate__sys { get; set; }
        
        public string abbreviation__sys { get; set; }
        
        public string link__sys { get; set; }

        public string gloabl_id__sys { get; set; }

        public DateTime systemmodstamp__v { get; set; }



        public DateTime UploadTimeStamp { get; set; }


        public bool IsLocked { get; set; }
    }
}
