namespace SeltaVo.Repository
{
    /// <summary>
    /// This is data object to represent FLS limited fields
    /// </summary>
    public class FLSAccessField
    {
        public string FieldName { get; set; }
        public string SObjectName { get; set; }

        public string SQLFieldName
        {
            get
            {
                // Qualifies the column by its object, for example "account__v" and "name__v" give
                // "account__v.name__v".
                return SObjectName + '.' + FieldName;
            }
        }

        public bool HasFLSAccess { get; set; }
        public int Sequence { get; set; }
    }
}
