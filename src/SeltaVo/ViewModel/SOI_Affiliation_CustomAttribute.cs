/*
 * Property bag describing one custom attribute field: its name and label, its picklist entries in
 * three forms, and flags for whether it is editable and whether it is a multi-select picklist.
 */
using SeltaVo.Database;
using System.Collections.ObjectModel;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel
{
    public class SOI_Affiliation_CustomAttribute
    {
        public string fieldName { get; set; }
        public string fieldLabel { get; set; }
        public PicklistEntry[] PicklistEntries { get; set; }
        public ObservableCollection<TortenexPicklistEntry> DataPicklistEntries { get; set; }
        public ObservableCollection<MyKeyValue> DataPicklistEntriesWithAll { get; set; }
        public bool CustomAttributeEditable { get; set; }
        public bool IsMultiPicklist { get; set; }
    }
}
