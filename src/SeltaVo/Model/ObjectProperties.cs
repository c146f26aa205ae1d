namespace SeltaVo.Model
{
    /// <summary>
    /// Field names of attachment__sys records (see MAttachment.MappingSfdcNameToSysName).
    /// </summary>
    public static class ObjectProperties
    {
        public const string ATTACHMENT_ID = "attachment_id__sys";
        public const string FILE_NAME = "file_name__sys";
        public const string OBJECT_RECORD_ID = "object_record_id__sys";
        public const string OBJECT_NAME = "object_name__sys";
    }
}
