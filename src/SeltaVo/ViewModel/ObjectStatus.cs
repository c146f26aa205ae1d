namespace SeltaVo.ViewModel
{
    /// <summary>
    /// Status picklist values of orders, inventory monitorings and contracts that the error page
    /// (VMErrors) compares against.
    /// </summary>
    public static class ObjectStatus
    {
        public const string SAVED = "saved__v";
        public const string SUBMITTED = "submitted__v";
        public const string SIGNED = "signed__v";
        public const string VOIDED = "voided__v";
    }
}
