namespace SeltaVo.Repository.EM
{
    /// <summary>
    /// Keys of the values that open a new record: SObjName names its object
    /// (NavigationService.NavigateToNewObject reads it).
    /// </summary>
    public class MSObjectSchema
    {
        public const string fldSObjName = "SObjName";
    }
}
