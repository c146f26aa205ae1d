/*
 * Plain holder for the four display strings and the date of a recent event entry; DtTm is a public
 * field, not a property.
 */
using System;

namespace SeltaVo.ViewModel.EM.AttendeeHub
{
    /// <summary>
    /// Model of Display infos
    /// </summary>
    public class HubAttendeeRecentEventInfo
    {
        public string DisplayInfo1 { get; set; }
        public string DisplayInfo2 { get; set; }
        public string DisplayInfo3 { get; set; }
        public string DisplayInfo4 { get; set; }
        public DateTime DtTm;
    }
}
