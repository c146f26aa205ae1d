/*
 * Pairs a DynamicField with a raw value and a separately set formatted value; nothing here derives
 * one from the other.
 */
using Metadata.SeltaVo.Metadata.VaultObject;

namespace MelneDor.HostApp.Applications.Models
{
    public class DynamicFieldData
    {
        public DynamicFieldData(DynamicField field)
        {
            Field = field;
        }

        public object Value { get; set; }
        public object FormattedValue { get; set; }
        public DynamicField Field { get; set; }
    }
}
