/*
 * None is 0, so default(ExtFieldType) is None; RecordType is last at 12.
 */
namespace SeltaVo.View.Controls
{
    public enum ExtFieldType
    {
        None,
        Integer,
        Decimal,
        Currency,
        CaseBox,
        Date,
        DateTime,
        Picklist,
        SplitPickList,
        MultiPicklist,
        TextArea,
        CheckBox,
        RecordType
    }
}
