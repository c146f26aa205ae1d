/*
 * Data holder pairing an object name and its parent object with a list of record type names.
 */
using System.Collections.Generic;

namespace SeltaVo.Settings
{
    public class DisableRLNew
    {
        public string SObject { get; set; }
        public string ParentSObject { get; set; }
        public List<string> RecordTypeNames { get; set; }
    }
}
