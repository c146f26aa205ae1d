/*
 * Plain row for one filter condition in the bookmark wire JSON, holding object, field, operator
 * and value; sub-object rows also carry unique name/value, a "1"/"0" linked flag and a grouping
 * id.
 */
using System.Diagnostics;
using Newtonsoft.Json;

namespace SeltaVo.ViewModel.MySchedule.SchedulerSidebar
{
    [DebuggerDisplay("FilterCriterion {ObjectName}.{FieldName}::{OP}::{FieldValue}")]
    public class FilterCriterion
    {
        public string ObjectName { get; set; }
        public string FieldName { get; set; }
        public string FieldValue { get; set; }
        public string OP { get; set; }
        public string UniqueName { get; set; }
        public string UniqueValue { get; set; }

        public string isLinkedSubFLO {get;set;}
        public string groupingId { get; set; }


    }
}
