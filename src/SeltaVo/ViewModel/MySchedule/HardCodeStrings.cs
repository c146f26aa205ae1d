namespace SeltaVo.ViewModel.MySchedule
{
    /// <summary>
    /// API names the schedule queries select by: the record id field and the record type object
    /// (joined as a parent so an item can show its record type's name).
    /// </summary>
    public static class HardCodeStrings
    {
        public const string ID = "id";
        public const string OBJECTTYPE__V = "object_type__v";
    }
}
