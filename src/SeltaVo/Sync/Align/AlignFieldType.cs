/*
 * Field kinds are numbered by position only, so ID is 0 and Object is 12, and inserting a member
 * renumbers every member after it.
 */
namespace SeltaVo.Sync.Align
{
    public enum AlignFieldType
    {
        ID,
        Boolean,
        String,
        ExactMatchString,
        Date,
        DateTime,
        ObjectReference,
        Number,
        Picklist,
        URL,
        Autonumber,
        Component,
        Object
    }
}
